/*
 * Options shared by the save and load paths; one global instance serves every manager.
 */
namespace Game.Services
{
    public class SaveLoadParams
    {
        public static readonly SaveLoadParams global = new SaveLoadParams();
    }
}
