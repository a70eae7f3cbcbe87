using System;
using Game.Session.Board;
using Game.Session.Entities.Components;

namespace Game.Session.Entities.Config
{
    public class PathConfig : BaseConfig
    {
        public enum Stacking
        {
            None,
            ElevatorFromGroundFloor,
            ElevatorFromAnyFloor,
        }

        public enum Filter
        {
            None,
            HomeOnly,
            WalkersOnly,
            ServiceOnly,
        }

        public bool impassable;
        /// <summary>
        /// Stairs is the default path type.
        /// </summary>
        public PathModType type = PathModType.Stairs;
        public Stacking stacking;
        public Filter pathfilter;
        /// <summary>
        /// Vertical cost and speed both default to 1.
        /// </summary>
        public float vcost = 1;
        public float vspeed = 1;
        public GridPos origin = new GridPos(0, 0);

        public override Type GetComponentType()
        {
            return typeof(PathComponent);
        }

        public bool usePathFiltering
        {
            get { return pathfilter != Filter.None; }
        }

        public bool isElevatorStandard
        {
            get { return type == PathModType.Elevator; }
        }

        public bool isElevatorHotel
        {
            get { return type == PathModType.ElevatorWide; }
        }

        /// <summary>
        /// True for both the standard and the wide elevator.
        /// </summary>
        public bool isElevatorAny
        {
            get { return type == PathModType.Elevator || type == PathModType.ElevatorWide; }
        }
    }
}
