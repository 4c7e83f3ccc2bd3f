using Util.Diagnostics;
using Util.DataTypeExtension;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace Util.IO
{
  /// <summary>
  /// Static helpers for creating, validating, copying, clearing and opening folders. Most methods
  /// report failure through the return value and log it with ExceptionAlert; only
  /// CreateDirectoryIfNotExists rethrows.
  /// </summary>
  public class DirectoryUtil
  {
    /// <summary>
    /// Returns the full name of the directory
    /// </summary>
    public static string CreateDirectoryIfNotExists(string dir)
    {
      bool dirWasCreated;
      return CreateDirectoryIfNotExists(dir, out dirWasCreated);
    }

    /// <summary>
    /// Returns the full name of the directory
    /// </summary>
    public static string CreateDirectoryIfNotExists(string dir, out bool dirWasCreated)
    {
      DirectoryInfo di = new DirectoryInfo(dir);
      dirWasCreated = false;
      if (!di.Exists)
      {
        try
        {
          di.Create();
          dirWasCreated = true;
        }
        catch (System.Exception ex)
        {
          Util.Diagnostics.Debug.ExceptionAlert(ex);
          // Rethrowing with "throw ex" resets the stack trace to this line, so callers see this
          // method as the origin of the error.
          throw ex;
        }
      }
      return di.FullName;
    }

    /// <summary>
    /// Returns the full name of the file, or empty string if the file could not be created
    /// </summary>
    public static string CreateEmptyFileIfNotExists(string filename, out bool fileWasCreated)
    {
      // The variable is a FileInfo despite its name. Create() returns an open stream, which is
      // disposed at once so the new file is not left locked.
      FileInfo di = new FileInfo(filename);
      fileWasCreated = false;
      if (!di.Exists)
      {
        try
        {
          di.Create().Dispose();
          fileWasCreated = true;
        }
        catch (System.Exception ex)
        {
          Util.Diagnostics.Debug.ExceptionAlert(ex);
          // Callers must check for an empty string, since no exception reaches them.
          return String.Empty;
        }
      }
      return di.FullName;
    }

    public static string MakeValidFileName(string fileName)
    {
      char[] invalidFileNameChars = Path.GetInvalidFileNameChars();
      for (int i = 0; i < invalidFileNameChars.Length; i++)
      {
        fileName = fileName.Replace(invalidFileNameChars[i], '_');
      }
      // Both separators are replaced explicitly, in addition to the platform list of invalid
      // characters.
      fileName = fileName.Replace('\\', '_');
      fileName = fileName.Replace('/', '_');
      fileName = fileName.Trim();
      // After trimming, an empty name, "." or ".." would refer to the current or parent folder, so
      // each is replaced with a literal name that keeps its dots.
      if (fileName.IsEmpty())
        fileName = "_";
      else if (fileName == ".")
        fileName = "_._";
      else if (fileName == "..")
        fileName = "_.._";

      // The name is cut to 255 characters, so two long names that share the same first 255
      // characters end up identical.
      if (fileName.Length > 255)
      {
        fileName = fileName.Substring(0, 255);
      }

      return fileName;
    }

    public static bool IsValidFileName(string fileName)
    {
      if (fileName.IsEmpty())
        return false;
      char[] invalidFileNameChars = Path.GetInvalidFileNameChars();
      if (invalidFileNameChars != null && fileName.IndexOfAny(invalidFileNameChars) >= 0)
      {
        return false;
      }
      // A name with a leading dot is rejected even though Windows allows it, for example
      // ".config".
      if (fileName.Length > 0)
      {
        if (fileName[0].Equals('.'))
        {
          return false;
        }
      }
      return true;
    }

    /// <summary>
    /// Path characters are checked after the file-name check, so a directory name must pass both
    /// character sets.
    /// </summary>
    public static bool IsValidDirectoryName(string directoryName)
    {
      if (!IsValidFileName(directoryName))
        return false;

      char[] invalidPathChars = Path.GetInvalidPathChars();
      if (invalidPathChars != null && directoryName.IndexOfAny(invalidPathChars) >= 0)
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Checks if path is empty (no registered directories or files)
    /// </summary>
    public static bool IsEmpty(string directoryName)
    {
      // Directory.GetFiles throws if the directory does not exist; that exception is not caught
      // here.
      if (Directory.GetFiles(directoryName).Count() != 0 || Directory.GetDirectories(directoryName).Count() != 0)
        return false;
      return true;
    }

    /// <summary>
    /// Removes readonly flags for the files in the specified directory
    /// </summary>
    public static void ResetReadOnlyAttribute(string path)
    {
      ResetReadOnlyAttribute(path, false);
    }

    /// <summary>
    /// With the 'recursive' option set, everything in the directories in the specified directory also
    /// gets reset
    /// </summary>
    public static void ResetReadOnlyAttribute(string path, bool recursive)
    {
      // Any failure, including one in a subdirectory, is logged and ends the whole walk, so files
      // visited later keep their read-only flag.
      try
      {
        DirectoryInfo di = new DirectoryInfo(path);
        FileInfo[] files = di.GetFiles();
        foreach (FileInfo file in files)
        {
          if ((file.Attributes & FileAttributes.ReadOnly) != 0)
          {
            file.Attributes = file.Attributes & ~FileAttributes.ReadOnly;
          }
        }
        if (recursive)
        {
          DirectoryInfo[] directories = di.GetDirectories();
          foreach (DirectoryInfo directory in directories)
          {
            ResetReadOnlyAttribute(directory.FullName, recursive);
          }
        }
      }
      catch (System.Exception ex)
      {
        Util.Diagnostics.Debug.ExceptionAlert(ex);
      }
    }

    /// <summary>
    /// Removes file
    /// </summary>
    /// <returns>Wheter the operation succeeded or not</returns>
    public static bool RemoveFile( string path )
    {
      // An empty path or one of only trailing spaces counts as failure, but a file that is already
      // absent counts as success.
      if ( path.IsEmptyTrimEnd() )
        return false;

      if ( !File.Exists( path ) )
        return true;

      try
      {
        FileInfo fi = new FileInfo( path );
        // The read-only flag is cleared first because FileInfo.Delete fails on read-only files.
        if ( (fi.Attributes & FileAttributes.ReadOnly) != 0 )
        {
          fi.Attributes = fi.Attributes & ~FileAttributes.ReadOnly;
        }
        fi.Delete();
      }
      catch
      {
        return false;
      }
      return true;
    }

    /// <summary>
    /// Removes all files in specified path.
    /// </summary>
    /// <returns>Wheter the operation succeeded or not</returns>
    public static bool RemoveFiles( string path )
    {
      if ( path.IsEmptyTrimEnd() )
        return false;

      try
      {
        // Flags are reset only at the top level, and subdirectories are not deleted.
        ResetReadOnlyAttribute( path );
        string[] fileNames = Directory.GetFiles( path );
        foreach ( string fileName in fileNames )
        {
          File.Delete( fileName );
        }
      }
      catch
      {
        return false;
      }
      return true;
    }

    /// <summary>
    /// Removes all files and subdirectories recursively in specified path.
    /// </summary>
    /// <returns>Wheter the operation succeeded or not</returns>
    public static bool RemoveDirectoriesAndFiles(string path)
    {
      if (path.IsEmptyTrimEnd())
        return false;

      try
      {
        DirectoryInfo di = new DirectoryInfo(path);
        // A root such as "c:\" has no parent, so whole drives are never wiped.
        if (di.Parent == null) // Om path är "c:\" eller en annan root-directory
          return false;
        // Flags are cleared recursively first so that Delete(true) does not fail on read-only
        // files.
        ResetReadOnlyAttribute(path, true);
        di.Delete(true);
      }
      catch (System.Exception ex)
      {
        Util.Diagnostics.Debug.ExceptionAlert(ex);
        return false;
      }
      return true;

    }

    /// <summary>
    /// Renames a directory if both paths has the same parent, otherwise false is returned.
    /// </summary>
    public static bool RenameDirectory(string oldPath, string newPath)
    {
      try
      {
        // A rename is allowed only within the same parent folder; a move elsewhere returns false.
        if (!Directory.GetParent(oldPath).ToString().Equals(Directory.GetParent(newPath).ToString()))
          return false;
        Directory.Move(oldPath, newPath);
      }
      catch (System.Exception ex)
      {
        Util.Diagnostics.Debug.ExceptionAlert(ex);
        return false;
      }
      return true;
    }

    /// <summary>
    /// Only top-level files are copied, and existing destination files are overwritten. A missing
    /// source still counts as success.
    /// </summary>
    public static bool CopyFilesInDirectory(string sourcePath, string destinationPath)
    {
      try
      {
        CreateDirectoryIfNotExists(destinationPath);
        if (Directory.Exists(sourcePath))
        {
          string[] files = Directory.GetFiles(sourcePath);

          // Copy the files and overwrite destination files if they already exist.
          foreach (string s in files)
          {
            // Use static Path methods to extract only the file name from the path.
            string fileName = Path.GetFileName(s);
            string destFile = Path.Combine(destinationPath, fileName);
            System.IO.File.Copy(s, destFile, true);
          }
        }
      }
      catch (System.Exception ex)
      {
        Util.Diagnostics.Debug.ExceptionAlert(ex);
        return false;
      }
      return true;
    }

    public static bool CopyDirectory(string SourcePath, string DestinationPath, bool OverwriteExisting)
    {
      bool ret = true;
      try
      {
        // A trailing backslash is ensured because destination names are built by plain string
        // concatenation below.
        SourcePath = SourcePath.EndsWith(@"\") ? SourcePath : SourcePath + @"\";
        DestinationPath = DestinationPath.EndsWith(@"\") ? DestinationPath : DestinationPath + @"\";


        if (System.IO.Directory.Exists(SourcePath))
        {
          if (System.IO.Directory.Exists(DestinationPath) == false)
            System.IO.Directory.CreateDirectory(DestinationPath);

          foreach (string fls in System.IO.Directory.GetFiles(SourcePath))
          {
            FileInfo flinfo = new FileInfo(fls);
            flinfo.CopyTo(DestinationPath + flinfo.Name, OverwriteExisting);
          }
          foreach (string drs in System.IO.Directory.GetDirectories(SourcePath))
          {
            DirectoryInfo drinfo = new DirectoryInfo(drs);
            // A failing subdirectory marks the result false but does not stop the remaining
            // siblings. An exception at this level stops everything left here.
            if (CopyDirectory(drs, DestinationPath + drinfo.Name, OverwriteExisting) == false)
              ret = false;
          }
        }
      }
      catch (System.Exception ex)
      {
        Util.Diagnostics.Debug.ExceptionAlert(ex);
        ret = false;
      }
      return ret;
    }

    /// <summary>
    /// Öppnar path i Utforskaren.
    /// </summary>
    /// <param name="path">Den sökväg som ska öppnas</param>
    /// <returns>Om sökvägen kunde öppnas i Utforskaren.</returns>
    public static bool OpenDirectory(string path)
    {
      try
      {
        // The path is passed unquoted, so explorer.exe receives any spaces in it as part of its
        // argument string.
        System.Diagnostics.Process.Start(
            new System.Diagnostics.ProcessStartInfo
            {
              FileName = "explorer.exe",
              Arguments = path
            });
        return true;
      }
      catch (System.Exception ex)
      {
        Util.Diagnostics.Debug.ExceptionAlert(ex);
        ex.ToString();
        return false;
      }
    }
  }
}
