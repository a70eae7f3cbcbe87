using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Game.UI.Session.Hotels {
  /// <summary>
  /// Sits on each filter toggle; group decides which tag list the tagname joins, so every toggle
  /// needs a Toggle on the same object.
  /// </summary>
  public class PerformerListFilterContext : UnityEngine.MonoBehaviour {
    public enum Group {
      Type, Size
    }

    [SuppressMessage("Microsoft.Performance", "CA1802:UseReadonlyFieldsForReadonlyLists", Justification = "<Pending>")]
    public static readonly List<Group> ALL_GROUPS = new List<Group>{ Group.Type, Group.Size };

    public Group group;
    public string tagname;
  }
}
