namespace TeldaDor.ServicePart.Utils {
 using System;
 using System.Collections.Generic;


 public class RequestIntervalCounter
 {
  readonly uint _minimalInterval;
  readonly List<ulong> _intervals;

  int _currentIndex;
  ulong _timesToWait;

  public RequestIntervalCounter(List<ulong> intervals, uint minimalInterval)
  {
   _minimalInterval = minimalInterval;
   if (intervals == null || intervals.Count == 0)
    _intervals = new List<ulong> { 0 };
   else
    _intervals = intervals;

  }
  public void ReportRequestResult(bool success)
  {
   if (_timesToWait != 0)
    throw new InvalidOperationException("Requests aren't allowed");

   if (success)
   {
    if (_currentIndex > 0)
     _currentIndex--;
   }
   else
   {
    if (_currentIndex < _intervals.Count - 1)
     _currentIndex++;
   }

   _timesToWait = _intervals[_currentIndex] / _minimalInterval;
   if (_intervals[_currentIndex] % _minimalInterval != 0)
    _timesToWait++;
  }

  public void WaitIfNeed()
  {
   if (_timesToWait != 0)
   {
    System.Threading.Thread.Sleep((int)_minimalInterval);
    _timesToWait--;
   }
  }

  public bool RequestAllowed()
  {
   return _timesToWait == 0;
  }

  public ulong MsecRemain()
  {
   return _minimalInterval * _timesToWait;
  }
 }
}
