/*
 * Reads an INI file into a dictionary keyed by lower-cased "section<tab>key", then answers lookups
 * as strings or nullable ints. Until Load succeeds, each getter returns its default.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Util.DataTypeExtension;

namespace Util.IO
{
  /// <summary>
  /// Fungerar som en wrapper istället för GetPrivateProfileString
  /// </summary>
  public class INIFileReader
  {
    public INIFileReader()
    {
    }

    public INIFileReader( string iniFile )
    {
      Load( iniFile );
    }

    public bool Load( string iniFile )
    {
      // The dictionary is not cleared, so a second Load merges into it and earlier values win. A
      // missing file returns false without an exception.
      IsLoaded = false;
      try
      {
        if ( File.Exists( iniFile ) )
        {
          using ( StreamReader beginReadStream = new StreamReader( iniFile, System.Text.Encoding.Default ) )
          {
            string iniSection = string.Empty;
            string sRad;
            while ( ( sRad = beginReadStream.ReadLine() ) != null )
            {
              if ( sRad.StartsWith( "[" ) )
              {
                iniSection = sRad.SubstringSafe( 1, sRad.IndexOf( ']' ) - 1 );
              }
              else if ( !sRad.IsEmpty() && !sRad.StartsWith( ";" ) )
              {
                string key = sRad.SubstringSafe( 0, sRad.IndexOf( '=' ) );
                string val = sRad.SubstringSafe( sRad.IndexOf( '=' ) + 1, sRad.Length );
                // Key and value are not trimmed: "Port = 5" under [Main] is stored as "main\tport
                // " with value " 5". Lookups build the same lower-cased form, so they are
                // case-insensitive.
                string iniSectionKey = string.Format( "{0}\t{1}", iniSection, key ).ToLower();
                // On a duplicate key, the first value stays.
                if ( !IniFileContent.ContainsKey( iniSectionKey ) )
                {
                  IniFileContent.Add( iniSectionKey, val );
                }
              }
            }
            IsLoaded = true;
          }
        }
          
      }
      catch ( System.Exception ex )
      {
        // Any read failure is logged and Load returns false.
        Util.Diagnostics.Debug.ExceptionAlert( ex );
      }
      return IsLoaded;
    }

    public string GetProfileString( string iniSection, string key )
    {
      return GetProfileString( iniSection, key, string.Empty );
    }

    public string GetProfileString( string iniSection, string key, string defaultValue )
    {
      if ( !IsLoaded )
        return defaultValue;
      string val = defaultValue;
      // TryGetValue sets val to null on a miss, hence the ternary.
      bool hasValue = IniFileContent.TryGetValue( string.Format( "{0}\t{1}", iniSection, key ).ToLower(), out val );
      return hasValue ? val : defaultValue;
    }

    public int? GetProfileInt( string iniSection, string key )
    {
      return GetProfileInt( iniSection, key, null );
    }

    public int? GetProfileInt( string iniSection, string key, int? defaultValue )
    {
      if ( !IsLoaded )
        return defaultValue;
      // A null default separates a missing key from a present one; an unparsable value also yields
      // the default.
      string val = GetProfileString( iniSection, key, null );
      int? retval = defaultValue;
      int num;
      if ( val != null && int.TryParse( val, out num ) )
        retval = num;
      return retval;
    }


    public bool IsLoaded
    {
      get;
      private set;
    }

    private Dictionary<string, string> IniFileContent
    {
      get
      {
        return iniFileContent;
      }
      set
      {
        iniFileContent = value;
      }
    }
    Dictionary<string, string> iniFileContent = new Dictionary<string, string>();
  }
}
