/*
 * Blocks the calling thread for a given number of milliseconds measured with a Stopwatch, sleeping
 * where it can and polling until the time is up. The Stopwatch is an instance field, so one
 * instance must not be used by several threads at once.
 */
using System.Diagnostics;
using System.Threading;

namespace TelteTo.Tools
{
    /// <summary>
    /// Wartet eine exakte kurzzeit ab (msec genau)
    /// slow waiting hat min 16msec verzögerung, d.h. empfindften von 75msec statt 100msec ist nicht möglich.
    /// diese Klasse sieht den ms fractionTimer als Vergleichswert.
    /// </summary>
    public class ExactShorttimeWaiter
    {
        #region private
        private Stopwatch stopwatch;
        #endregion

        #region constructor
        public ExactShorttimeWaiter()
        {
            stopwatch = new Stopwatch();
        }               
        #endregion

        #region public methods


        /// <summary>
        /// Wartet die angegebene Zeit ab; bei langen Wartezeiten wird zunächst geschlafen,
        /// danach bis zum Ablauf der Zeit gepollt
        /// </summary>
        /// <param name="milliseconds">Millisekunden die gemessen werden sollen</param>
        public void WaitShortTime(int milliseconds)
        {
            stopwatch.Reset();
            stopwatch.Start();
            
            // Long waits first sleep all but 50 ms; for 1000 ms that is a 950 ms sleep followed by
            // about 50 ms of polling.
            if (milliseconds > 500) 
                Thread.Sleep(milliseconds - 50);   // Ressourcen sparen

            while (stopwatch.ElapsedMilliseconds < milliseconds)
            {
                // From 30 ms on, each poll sleeps 1 ms; shorter waits spin without sleeping. A
                // zero or negative value returns at once.
                if (milliseconds > 29)
                    Thread.Sleep(1);  
            }

            stopwatch.Stop();
        }

        #endregion
    }
}
