/*
 * Declares the combo-box entry types the customer form uses: thin wrappers that pair customer
 * type, status, civil status, VAT period and periodic summary enum values, held as short codes,
 * with display text. It also holds a fixed civil status list and a holder for a country that may
 * be missing. The static fields are shared by every instance of the form.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using WPFUtil;
using WPFUtil.WindowSupport;
using WPFUtil.DataGrid;


using Util;

using BureauServer;
using BureauServer.BusinessObjects;
using static BureauServer.BusinessObjects.Customer;


using Bureau.UserControls;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using System.Windows.Threading;

namespace Bureau
{
  /// <summary>
  /// Interaction logic for CustomerFormSuc.xaml
  /// </summary>
  public partial class CustomerFormSuc : FormSucBase, INoteUserControlContainer, IDragDropSupport
  {
    /// <summary>
    /// Static, so a single timer reference is shared by all CustomerFormSuc windows rather than
    /// kept per form.
    /// </summary>
    private static DispatcherTimer beginEditWaitTimer = null;

    /// <summary>
    /// Static like the timer, so a single data grid reference belongs to the whole class and can
    /// outlive the form that set it.
    /// </summary>
    private static ExtDataGrid currentOrLastFilesDataGrid = null;

    #region EmptyCountry

    /// <summary>
    /// Pairs a country id that may be null with its native name, so an entry can exist without a
    /// real country behind it.
    /// </summary>
    class EmptyCountry
    {
      public EmptyCountry(Guid? countryId, string countryNative)
      {
        CountryId = countryId;
        CountryNative = countryNative;
      }

      public string CountryNative { get; set; }
      public Guid? CountryId { get; set; }
    }

    #endregion

    #region CivilStatus

    /// <summary>
    /// Six fixed entries, one for each listed CivilStatusEnum value, each paired with its Swedish
    /// display text; being static, the list is built once for the class.
    /// </summary>
    public static List<CivilStatusEntry> civilStatuses = new List<CivilStatusEntry>()
      {
        new CivilStatusEntry(CivilStatusEnum.Unmarried, "Ensamstående"),
        new CivilStatusEntry(CivilStatusEnum.Married, "Gift"),
        new CivilStatusEntry(CivilStatusEnum.Cohabitation, "Sambo utan gemensamma barn"),
        new CivilStatusEntry(CivilStatusEnum.CohabitationWithChild, "Sambo med gemensamma barn"),
        new CivilStatusEntry(CivilStatusEnum.Partnership, "Registrerat partnerskap"),
        new CivilStatusEntry(CivilStatusEnum.DecedentEstate, "Dödsbo")
      };


    #endregion

    #region CustomerTypeEntry

    /// <summary>
    /// Each entry class here casts its enum to short before calling the base constructor, so enum
    /// values must fit in -32768 to 32767; for example, a code with value 2 is stored as the short
    /// 2 together with its text.
    /// </summary>
    public class CustomerTypeEntry : ComboInfoShortTextEntry
    {
      public CustomerTypeEntry(CustomerTypeEnum code, string text)
        : base((short)code, text)
      {
      }
    }
    #endregion

    #region CustomerStatusEntry

    public class CustomerStatusEntry : ComboInfoShortTextEntry
    {
      public CustomerStatusEntry(CustomerStatusEnum code, string text)
        : base((short)code, text)
      {
      }
    }
    #endregion

    #region CivilStatusEntry

    public class CivilStatusEntry : ComboInfoShortTextEntry
    {
      public CivilStatusEntry(CivilStatusEnum code, string text)
        : base((short)code, text)
      {
      }
    }
    #endregion

    #region VATPeriodEntry

    public class VATPeriodEntry : ComboInfoShortTextEntry
    {
      public VATPeriodEntry(VATPeriodEnum code, string text)
        : base((short)code, text)
      {
      }
    }
    #endregion

    #region PeriodicSummaryEntry

    public class PeriodicSummaryEntry : ComboInfoShortTextEntry
    {
      public PeriodicSummaryEntry(PeriodicSummaryPeriodEnum code, string text)
        : base((short)code, text)
      {
      }
    }
    #endregion
  }
}
