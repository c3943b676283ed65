/*
 * Switchable outlet: Toggle sets on or off, GetState reports it.
 */
using System.Threading.Tasks;

namespace Pribevel.Cameras.Actions;

public interface IOutlet {
    public string type { get; }

    Task<bool> Toggle(bool stateOn);
    Task<int> GetState();
}
