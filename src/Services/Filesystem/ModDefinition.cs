/*
 * Describes one mod: its name and description, where it comes from, and the workshop item it was
 * shared as, if any. Local mods can be deleted and shared; a local mod with a workshop id has been
 * shared already.
 */
namespace Game.Services.Filesystem
{
    public class ModDefinition
    {
        public ModID modid;
        public string name;
        public string description;
        public string workshopid;

        /// <summary>
        /// True for a mod found in the local mods folder, false for one from the workshop.
        /// </summary>
        public bool local;

        public bool IsLocalOnly { get { return local && workshopid == null; } }
        public bool IsLocalShared { get { return local && workshopid != null; } }
        public bool IsWorkshop { get { return !local; } }
        public bool CanBeDeleted { get { return local; } }
        public bool CanBeShared { get { return local; } }
    }
}
