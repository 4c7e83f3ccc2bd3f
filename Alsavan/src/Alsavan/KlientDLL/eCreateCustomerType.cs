using Alsavan;


namespace Alsavan.KlientDLL
{
    /// <summary>
    /// Unknown is first, so a default or zero-initialised value means the customer type is not yet
    /// chosen.
    /// </summary>
    public enum eCreateCustomerType { Unknown, Company, Person,
        // The names Bureau uses: BestMatch and FreeText leave the choice to the org no.
        BestMatch = Unknown, FreeText = Unknown, PrivatePerson = Person, ECONOMIC = Company, ECONOMIC_PRIVATE = Person };
}
