using System.Collections.Generic;
using Pribevel.Mobile.Core.Effects;

namespace Pribevel.Mobile.Core.Tools
{
    /// <summary>
    /// Handler signature for a batch of touch events raised together.
    /// </summary>
    public delegate void TouchActionsEventHandler(object sender, IEnumerable<TouchActionEventArgs> args);
}
