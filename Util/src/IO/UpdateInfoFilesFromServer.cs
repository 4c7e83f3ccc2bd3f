/*
 * Downloads a URL to a local path through a "path.tmp" file, copies it over the target and deletes
 * the temp file. It then sets the target's last write time from the server's Last-Modified. Any
 * exception returns false.
 */
using System;
using System.IO;
using System.Net;

namespace Util.IO
{
  public class UpdateInfoFilesFromServer
  {
    /// <summary>
    /// Kopierar fil från server till lokal plats
    /// </summary>
    public static bool GetFileFromServer( string fileURL, string downloadURL )
    {
      try
      {
        // This request is used only for its Last-Modified header; WebClient fetches the content
        // separately.
        HttpWebRequest request = (HttpWebRequest)WebRequest.Create( fileURL );
        HttpWebResponse response = null;
        if ( request != null )
          response = (HttpWebResponse)request.GetResponse();

        WebClient client = new WebClient();
        if ( File.Exists( downloadURL + ".tmp" ) )
        {
          File.Delete( downloadURL + ".tmp" );
        }
        client.DownloadFile( fileURL, downloadURL + ".tmp" );
        // Copying from the temp file leaves the target untouched if the download fails partway.
        File.Copy( downloadURL + ".tmp", downloadURL, true );
        File.Delete( downloadURL + ".tmp" );
        if ( response != null )
        {
          File.SetLastWriteTime( downloadURL, response.LastModified );
          response.Close();
        }
        return true;
      }
      catch ( HttpListenerException httpEx )
      {
        httpEx.ToString();
        return false;
      }
      catch ( System.Exception ex )
      {
        ex.ToString();
        return false;
      }
    }
  }
}
