// Stand-in for Acr.UserDialogs: the app registers UserDialogs.Instance as its IUserDialogs and
// calls none of its dialogs, so the interface holds no members.
namespace Acr.UserDialogs
{
    public interface IUserDialogs
    {
    }

    public class UserDialogs : IUserDialogs
    {
        public static IUserDialogs Instance { get; } = new UserDialogs();
    }
}
