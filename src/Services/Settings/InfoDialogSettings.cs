using Game.Session.Entities.Config;
using System.Collections.Generic;

namespace Game.Services.Settings
{
	public class InfoDialogSettings
	{
		public List<InfoDialogDefinition> definitions;
	}

	/// <summary>
	/// Info panel layout for the listed selection modes, built from its modules.
	/// </summary>
	public class InfoDialogDefinition
	{
		public List<SelectionMode> units;
		public List<InfoModule> modules;
	}

	/// <summary>
	/// Each module writes itself into its own slot of an InfoConfig; when two modules share a type,
	/// the last one applied wins.
	/// </summary>
	public abstract class InfoModule
	{
		public abstract void ApplyToInfoConfig(InfoConfig config);
	}
	/// <summary>
	/// Holds the module chosen for each slot; a null slot means that module is absent.
	/// </summary>
	public class InfoConfig
	{
		public ModuleNameAndInfo nameAndInfo;
		public ModuleWorkplaceInfo workplaceInfo;
		public ModuleVariableRent variableRent;
		public ModuleHotelRoomInfo hotelRoomInfo;
		public ModuleEpilogue epilogue;
	}

    public class ModuleNameAndInfo : InfoModule
    {
		public bool customname;
		public bool configname;
		public bool configdescription;
		public bool operatingcosts;
		public bool repaircleanbutton;
		public bool satisfaction;
		public bool justsatinfobutton;

		public override void ApplyToInfoConfig(InfoConfig config)
		{
			config.nameAndInfo = this;
		}
	}

	public class ModuleWorkplaceInfo : InfoModule
	{
		public bool numpeople;
		public bool rent;
		public bool rentdetails;
		public bool workhours;
		public bool cycleworkers;
		public bool cycleresidents;

		public override void ApplyToInfoConfig(InfoConfig config)
		{
			config.workplaceInfo = this;
		}
	}

	public class ModuleVariableRent : InfoModule
	{
		public override void ApplyToInfoConfig(InfoConfig config)
		{
			config.variableRent = this;
		}
	}
}
