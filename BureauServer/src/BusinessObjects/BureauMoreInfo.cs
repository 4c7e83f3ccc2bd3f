namespace BureauServer.BusinessObjects
{
  using System;
  using Util.DataTypeExtension;

  /// <summary>
  /// Summary details shown for one office database.
  /// </summary>
  public class BureauMoreInfo
  {
    public bool isActiveFlagModified;
    bool _active;

    public string Name { get; set; }

    public string DatabaseName { get; set; }

    public DateTime LastChanged { get; set; }

    /// <summary>
    /// Write-only: unparsable or null text sets MinValue, which DisplayLastChanged shows as "Okänt"
    /// (unknown).
    /// </summary>
    public string LastChangedString 
    {
      set
      {
        DateTime date = new DateTime();
        if (value != null && value.TryParseDateTime(ref date))
        {
          LastChanged = date;
        }
        else
        {
          LastChanged = DateTime.MinValue;
        }
      }
    }

    public string DisplayLastChanged
    {
      get
      {
        if (LastChanged.Equals(DateTime.MinValue))
        {
          return "Okänt";
        }
        else
        {
          return LastChanged.ToShortDateString();
        }
      }
    }

    public DateTime LatestDBUpdateDate { get; set; }

    /// <summary>
    /// Unlike LastChanged, MinValue is not special-cased on read and is formatted as a date.
    /// </summary>
    public string LatestDBUpdateDateString 
    { 
      get
      {
        return LatestDBUpdateDate.ToShortDateString();
      }
      set
      {
        DateTime date = new DateTime();
        if (value != null && value.TryParseDateTime(ref date))
        {
          LatestDBUpdateDate = date;
        }
        else
        {
          LatestDBUpdateDate = DateTime.MinValue;
        }
      }
    }

    public int NumberOfCustomers { get; set; }

    public int NumberOfProgramUsers { get; set; }

    public string Version { get; set; }

    /// <summary>
    /// Determines if the Bureau is active.
    /// </summary>
    /// <remarks>
    /// To enable administration of bureaus using an deactivated "testequipment" the is no filtering on this field.
    /// Use <see cref="ActiveInMoreInfoDialog"/> in administration applications to enable/disable editing.
    /// </remarks>
    public bool Active
    {
      get
      {
        return _active;
      }
      set
      {
        _active = value;
      }
    }

    /// <summary>
    /// Property to be used in administrations applications as it checks <see cref="OldDatabase"/>.
    /// <para/>
    /// Returns false always if <see cref="OldDatabase"/> is set.
    /// <para/>
    /// Sets Active if not <see cref="OldDatabase"/> is set.
    /// </summary>
    public bool ActiveInMoreInfoDialog
    {
      get
      {
        if (OldDatabase)
        {
          return false;
        }
        else
        {
          return Active;
        }
      }
      set
      {
        if (!OldDatabase)
        {
          Active = value;
        }
      }
    }

    public bool OldDatabase { get; set; }
  }
}
