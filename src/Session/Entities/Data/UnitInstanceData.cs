using System;
using Game.Session.Entities.Config;
using MideTra.Math;
namespace Game.Session.Entities.Data {
	public class UnitInstanceData {
        public string name;
        public string template;
        public override string ToString()
        {
            return "UNIT: " + name + " / " + template;
        }


		public static UnitInstanceData MakeDebug(string name,string template) {
            var data = new UnitInstanceData {
                name = name,
                template = template
            };
            return data;
		}

		public static UnitInstanceData Make(EntityTemplate template, IRandom rng) {
            UnitInstanceData data = new UnitInstanceData();
            data.template = template.template;
			// The name comes from the template's unit config, so a null unit config throws here.
			data.ForceRandomizeName(template.unit, rng);
			return data;
		}

		public EntityTemplate FindTemplate()
        {
            return Game.ctx.entityman.FindTemplate(template);
		}   

		public void SetNameEscaped(string newname) {
			// Double quotes become two single quotes so names cannot hold a raw double quote.
			this.name = newname.Replace("\"", "''");
		}

		public void ForceRandomizeName(UnitConfig config, IRandom rng) {
			SetNameEscaped(config.GetRandomizedOrStandardLocName(rng));
		}
    }
}
