/*
 * Remote logging settings; isValidForPlayer picks every user id divisible by logmod, for example
 * ids 0, 10 and 20 when logmod is 10, and no user when logmod is 0.
 */
namespace Game.Services.Settings
{
    public class RemoteSettingsDefinition
    {
        public int logmod;
        public bool logerrors;
        public bool th;

        public RemoteSettingsDefinition()
        {
        }

        public bool isValidForPlayer(int userid)
        {
            return logmod != 0 && userid % logmod==0;
        }
    }
}
