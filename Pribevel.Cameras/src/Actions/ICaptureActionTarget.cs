/*
 * Settings an IAction reads: type, pre and post flags, delay, timeout and free-form map.
 */
namespace Pribevel.Cameras.Actions;
using System.Collections.Generic;

public interface ICaptureActionTarget {
    IDictionary<string, object> Settings { get; set; }
    string ActionTargetType { get; set; }
    bool PreAction { get; set; }
    bool PostAction { get; set; }
    int Delay { get; set; }
    int TimeOut { get; set; }
}
