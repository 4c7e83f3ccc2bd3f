namespace BureauServer.BusinessObjects
{
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Text;
  using Util.DataClasses;
  using Util.DataTypeExtension;
  using Util.DataTypes;
  using Util.Diagnostics;
  using Util.Object;

  /// <summary>
  /// Base for entities: holds validation messages, a new/modified state and an original copy, and
  /// raises change notifications.
  /// </summary>
  public class BusinessObject : INotifyPropertyChanged
  {
    protected BusinessObject _originalBusinessObject;
    private bool _isNew = false;
    private bool _isBusinessObjectModified = false;


    private List<ErrorDescription> errorDescriptions = new List<ErrorDescription>();


    public BusinessObject()
    {
      SetDefaultValues();
    }


    /// <summary>
    /// Only messages of Error severity count; warnings alone leave this false.
    /// </summary>
    public bool HasError
    {
      get
      {
        foreach (ErrorDescription e in ErrorDescriptions)
        {
          if (e.Severity == ErrorDescription.ErrorSeverity.Error)
          {
            return true;
          }
        }

        return false;
      }
    }


    /// <summary>
    /// True for any message, so it is also true when only errors exist.
    /// </summary>
    public bool HasWarning
    {
      get
      {
        return (ErrorDescriptions.Count != 0);
      }
    }


    public List<ErrorDescription> ErrorDescriptions
    {
      get
      {
        return errorDescriptions;
      }
    }


    public void ResetValidation()
    {
      ErrorDescriptions.Clear();
    }


    public void AddErrorDescription(string sourcePropertyName, string text)
    {
      ErrorDescriptions.Add(new ErrorDescription(sourcePropertyName, ErrorDescription.ErrorSeverity.Error, text));
    }


    public void AddWarningDescription(string sourcePropertyName, string text)
    {
      ErrorDescriptions.Add(new ErrorDescription(sourcePropertyName, ErrorDescription.ErrorSeverity.Warning, text));
    }


    public string GetErrorTexts()
    {
      return GetErrorTexts(false);
    }


    /// <summary>
    /// With numbering, entries after the first are preceded by a blank line, for example "1 - A",
    /// "", "2 - B".
    /// </summary>
    public string GetErrorTexts(bool addLineNumbers)
    {
      int errorNo = 0;
      StringBuilder text = new StringBuilder();

      foreach (ErrorDescription e in ErrorDescriptions)
      {
        if (addLineNumbers)
        {
          errorNo++;

          if (errorNo > 1)
          {
            text.AppendLine();
          }

          text.AppendLine(errorNo.ToString() + " - " + e.Text);
        }
        else
        {
          text.AppendLine(e.Text);
        }
      }

      return text.ToString();
    }

    
    public virtual void AdjustBeforeSave(ServerBLL serverBLL)
    {
    }


    /// <summary>
    /// Base rule: clears old messages, so it always returns true. Overrides should call it first
    /// and then add their own messages.
    /// </summary>
    public virtual bool Validate(ServerBLL serverBLL)
    {
      ResetValidation();
      return ErrorDescriptions.Count == 0;
    }


    /// <summary>
    /// Function to check if the object can be deleted.
    /// </summary>
    /// <param name="serverBLL">Microsoft SQL Server business-logic connection.</param>
    /// <param name="errorMessage">Returned error message describing why the object cannot be deleted.</param>
    /// <returns>True if object can be deleted; otherwise false.</returns>
    public virtual bool ValidateBeforeDelete(ServerBLL serverBLL, out string errorMessage)
    {
      errorMessage = string.Empty;
      return true;
    }


    #region INotifyPropertyChanged Members

    public event PropertyChangedEventHandler PropertyChanged;

    public void OnPropertyChanged(string propertyName)
    {
      if (this.PropertyChanged != null)
      {
         PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
      }
    }

    #endregion

    public BusinessObject OriginalBusinessObject
    {
      get
      {
        return _originalBusinessObject;
      }
      set
      {
        _originalBusinessObject = value;
      }
    }

    public bool IsNew
    {
      get
      {
        
        return _isNew;
      }
      set
      {
        _isNew = value;

      }
    }


    public bool IsBusinessObjectModified
    {
      get
      {
        return this._isBusinessObjectModified;
      }
      set
      {
        _isBusinessObjectModified = value;
      }
    }

    public virtual bool IsEmpty { get { return false; } }

    /// <summary>
    /// The id of the object's database row; each business object with a row overrides both.
    /// </summary>
    public virtual Guid GetUniqueId()
    {
      return Guid.Empty;
    }

    public virtual void SetUniqueId(Guid id)
    {
    }

    /// <summary>
    /// Runs from the constructor, before derived constructors; overrides must not depend on derived
    /// fields set there.
    /// </summary>
    public virtual void SetDefaultValues()
    {
      ObjectHelper.SetStringPropertiesToEmpty(this);
    }


    /// <summary>
    /// Use this function to make a copy of a list where the bussiness objects have a default constructor
    /// and all properties (that are to be cloned) can be assign via references
    /// </summary>
    /// <typeparam name="TBusinessObj">Type of business object to create a copy of</typeparam>
    /// <param name="sourceList">List of business objects</param>
    /// <returns></returns>
    public static List<TBusinessObj> CloneList<TBusinessObj>(List<TBusinessObj> sourceList) where TBusinessObj : BusinessObject, new()
    {
      List<TBusinessObj> list = new List<TBusinessObj>();

      foreach (TBusinessObj item in sourceList)
      {
        TBusinessObj cloned = new TBusinessObj();
        // Properties are assigned by reference, so nested objects and lists are shared with the
        // source, not copied.
        ObjectHelper.AssignViaReflection(cloned, item);
        list.Add(cloned);
      }

      return list;
    }
  }
    
}
