using System.Diagnostics;
using System.Text;

namespace Util.Diagnostics
{
  /// <summary>
  /// A Stopwatch wrapper that starts on construction unless told not to. Stop returns milliseconds
  /// by default or ticks when asked.
  /// </summary>
  public class Timer
  {
    Stopwatch _stopwatch;

    public Timer()
    {
      Start();
    }

    public Timer( bool startTimer )
    {
      Init();
      if ( startTimer )
      {
        Start();
      }
    }

    private void Init()
    {
      if ( _stopwatch == null )
      {
        _stopwatch = new Stopwatch();
      }
      else
      {
        _stopwatch.Reset();
      }
    }

    public void Reset()
    {
      Init();
    }

    public void Start()
    {
      Init();
      _stopwatch.Start();
    }

    /// <summary>
    /// Resume continues without resetting, so elapsed time accumulates; Start resets it.
    /// </summary>
    public void Resume()
    {
      if (_stopwatch == null)
      {
        Start();
      }
      else
      { 
        _stopwatch.Start();}

    }

    /// <summary>
    /// Stop timer
    /// </summary>
    /// <returns>Timer result in millisecons value ( 1000 ms = 1 s)</returns>
    public long Stop()
    {
      return Stop( false );
    }

    /// <summary>
    /// Stop timer
    /// </summary>
    /// <param name="getTicks">true if function should return ticks instead of millisecons</param>
    /// <returns>Timer result in millisecons( 1000 ms = 1 s) value or ticks value</returns>
    public long Stop( bool getTicks )
    {
      // Stop can be called repeatedly and returns the same total each time.
      if ( _stopwatch.IsRunning )
      {
        _stopwatch.Stop();
      }
      if ( !getTicks )
      {
        return _stopwatch.ElapsedMilliseconds;
      }
      return _stopwatch.ElapsedTicks;
    }

    /// <summary>
    /// Debug print result from timer.
    /// Result is displayed in millisecons (1000 ms = 1 s)
    /// </summary>
    /// <param name="label">Label describing the operation that the timer was testing</param>
    public void DebugWrite( string label )
    {
      DebugWrite( label, false );
    }

    /// <summary>
    /// Stop timer
    /// </summary>
    /// <param name="label">Label describing the operation that the timer was testing</param>
    /// <param name="getTicks">true if function should return ticks instead of millisecons</param>
    public void DebugWrite( string label, bool getTicks )
    {
      // The text is built but never written anywhere.
      long time = Stop( getTicks );

      StringBuilder strBld = new StringBuilder( "··Timer " + label + ": " + time.ToString() );
      if ( getTicks )
      {
        strBld.Append( " ticks\r\n" );
      }
      else
      {
        strBld.Append( " ms\r\n" );
      }
    }
  }
}
