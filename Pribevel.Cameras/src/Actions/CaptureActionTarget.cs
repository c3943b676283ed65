/*
 * Plain settable action target; Settings starts as an empty dictionary, never null by default, and
 * TimeOut defaults to 2000.
 */
namespace Pribevel.Cameras.Actions;

using System.Collections.Generic;
using Pribevel.Cameras.Capture;

public class CaptureActionTarget : ICaptureActionTarget {

    public string ActionTargetType { get; set; }
    public bool PreAction { get; set; }
    public bool PostAction { get; set; }
    public int Delay { get; set; }
    public IDictionary<string, object> Settings { get; set; } = new Dictionary<string, object>();
    public int TimeOut { get; set; } = 2000;
}
