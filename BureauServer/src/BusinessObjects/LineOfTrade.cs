/*
 * Holds one line-of-trade record: its name, an active flag, the owning bureau's id and its own id,
 * which GetUniqueId and SetUniqueId expose to the BusinessObject base. Each data setter raises a
 * property-changed notification so bound views update. New records default to Active, and Validate
 * accepts a record only when the name has content after trimming the end. Clone returns a new
 * instance whose values a reflection-based helper fills from this one.
 */
using System;
using System.Collections.Generic;
using Util.Object;
using Util.DataTypeExtension;

namespace BureauServer.BusinessObjects
{
  public class LineOfTrade : BusinessObject, ICloneable
  {
    private
      bool _isEmptyNewItem = false; // En indikator för att objektet i listan med branscher är blankt nyskapat, för att med Poweruser kunna behålla/återfå aktivt val
    private Guid _bureauId;
    private Guid _lineOfTradeId;
    private string _lineOfTradeName;
    private bool _active;
    public List<Customer> Customers;

    public override void SetDefaultValues()
    {
      // Active is set before the base class applies its own defaults.
      Active = true;
      base.SetDefaultValues();
    }

    /// <summary>
    /// A record counts as empty when its name is empty, so a new item without a name is treated as
    /// blank.
    /// </summary>
    public override bool IsEmpty { get { return LineOfTradeName.IsEmpty(); } }

    public override bool Validate(ServerBLL serverBLL)
    {
      // Results from an earlier run are cleared first so old errors do not linger.
      ResetValidation();
      // A name made only of trailing spaces counts as missing, and the error is keyed to the
      // LineOfTrade property.
      if (LineOfTradeName.IsEmptyTrimEnd()) {
        AddErrorDescription(Extensions.NameOf(() => LineOfTradeName), "Bransch måste anges.");
      }
      // The result is the negation of HasWarning as kept by the base class.
      return (!HasWarning);
    }

    //-----------------------------------------------------------------------------------
    public override Guid GetUniqueId()
    {
      return LineOfTradeId;
    }

    //-----------------------------------------------------------------------------------
    public override void SetUniqueId(Guid id)
    {
      LineOfTradeId = id;
    }

    //-----------------------------------------------------------------------------------
    public bool IsEmptyNewItem {
      get { return _isEmptyNewItem; }
      set { _isEmptyNewItem = value; }
    }

    //-----------------------------------------------------------------------------------
    public object Clone()
    {
      LineOfTrade c = new LineOfTrade(); ObjectHelper.AssignViaReflection(c, this); return c;
    }

    //-----------------------------------------------------------------------------------
    public Guid BureauId
    {
      get
      {
        return _bureauId;
      }
      set
      {
        _bureauId = value;
        OnPropertyChanged("BureauId");
      }
    }

    //-----------------------------------------------------------------------------------
    public Guid LineOfTradeId
    {
      get
      {
        return _lineOfTradeId;
      }
      set
      {
        _lineOfTradeId = value;
        OnPropertyChanged("LineOfTradeId");
      }
    }

    //-----------------------------------------------------------------------------------
    public string LineOfTradeName
    {
      get
      {
        return _lineOfTradeName;
      }
      set
      {
        _lineOfTradeName = value;
        OnPropertyChanged("LineOfTradeName");
      }
    }

    //-----------------------------------------------------------------------------------
    public bool Active
    {
      get
      {
        return _active;
      }
      set
      {
        _active = value;
        OnPropertyChanged("Active");
      }
    }

  }
}
