/*
 * Common shape of each gesture tool: the view it attaches to, the settings it shares, and attach
 * and detach.
 */
using Xamarin.Forms;
namespace Pribevel.Mobile.Core.Tools
{
    public interface IBaseTool
    {
        #region Properties

        ContentView View { get; set; }

        ISharedToolSettings SharedSettings { get; }

        #endregion

        #region Methods

        void Register(ContentView view = null);

        void Deregister();

        #endregion
    }
}
