using Game.Session.Entities.Config;
using UnityEngine;

namespace Game.Session.Entities
{
	/// <summary>
	/// Template, cursor, tag and animation names matched as strings, so a renamed value here no
	/// longer matches its definition.
	/// </summary>
	public class EntityConstants
	{
		public const string FLOOR_CURSOR = "floor-cursor";
		public const string FLOOR_TEMPLATE = "floor-base";
		public const string EXTENDED_CURSOR = "extended-cursor";
		public const string EXTENDED_TEMPLATE = "extended-base";
		public const string SKYBRIDGE_CURSOR = "skybridge-cursor";
		public const string SKYBRIDGE_TEMPLATE = "skybridge-base";
		public const string TALL_LOBBY_CURSOR_2 = "talllobby-cursor-2";
		public const string TALL_LOBBY_TEMPLATE_2 = "talllobby-base-2";
		public const string TALL_LOBBY_CURSOR_3 = "talllobby-cursor-3";
		public const string TALL_LOBBY_TEMPLATE_3 = "talllobby-base-3";
		public const string CASINO_TAG = "casino";
		public const string PIPE_CURSOR = "pipe-cursor";
		public const string TRASH_MOVEOUT = "trash-moveout";
		public const string TRASH_RELOCATE = "trash-relocate";
		public const string MAINTENANCE_OFFICE = "support-maintenance";
		public const string MAINTENANCE_OFFICE_EXPANDED = "support-maintenance-expanded";
		public const string CONSTRUCTION_OFFICE = "support-construction";
		public const string CONSTRUCTION_OFFICE_UPGRADED = "support-construction-expanded";
		public const string FLOOR_ANIM_DEFAULT = "default";
		public const string FLOOR_ANIM_DELETE = "delete";
		public const string FLOOR_ANIM_ERROR = "error";
		/// <summary>
		/// Same strings as the floor animation names, but a separate constant for tall lobbies.
		/// </summary>
		public const string TALL_LOBBY_ANIM_DEFAULT = "default";
		public const string TALL_LOBBY_ANIM_ERROR = "error";
		public const string EVENT_SPACE_PREP_SERVICE = "service-hotel-eventprep";
	}
}
