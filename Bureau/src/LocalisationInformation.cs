using BureauServer;

namespace Bureau
{
    /// <summary>
    /// Country-dependent names the program uses for the chart of accounts' folder structures. This
    /// program has the Swedish ones: a customer's yearly audit folder is "Årsakt YYYY", the folder
    /// SessionDirUtil creates and recognises.
    /// </summary>
    public static class LocalisationInformation
    {
        public static class ChartOfAccount
        {
            public static LocalisedResources GetLocalisedResources()
            {
                return new LocalisedResources();
            }
        }

        public class LocalisedResources
        {
            /// <summary>
            /// The yearly folder, relative to the customer's folder, that a copied year is put in.
            /// </summary>
            public string GetSubpathForYearlyEStructure(int year)
            {
                return SessionDirUtil.YearAct + " " + year;
            }

            /// <summary>
            /// The yearly folder, relative to the customer's folder, of the newest audit year.
            /// </summary>
            public string GetSubpathForLatestReko(int year)
            {
                return SessionDirUtil.YearAct + " " + year;
            }
        }
    }
}
