using Game.Session.Entities.Config;
using MideTra.Math;
using Xorshift = MideTra.Math.Xorshift;
using IRandom = MideTra.Math.IRandom;
using TinyMT = MideTra.Math.TinyMT;

namespace Game.Session.Entities.Components {
	
	/// <summary>
	/// Gives each entity its own persistent RNG, plus stateless hashes of its id.
	/// </summary>
	public class IdentityComponent : BaseComponent {

		public IdentityComponent() {}

		public IdentityConfig config { get { return _baseConfig as IdentityConfig; } }

		//
		// setup
		//

		public override void OnAfterEntityAdded(bool loaded) {
			base.OnAfterEntityAdded(loaded);
			
			// if IdentityData exists on the entity already (from a previous run) don't overwrite it
			var data = entity.data.ident;
			// The RNG is seeded only when there is none, so a loaded entity keeps its saved RNG
			// state. The seed is id XOR scenario seed, put through TinyMT to seed the Xorshift.
			if (data.rng == null) {
				data.modid = config.modid;

				// Add entity rng within the context of the simulation
				uint tinyseed = ((uint)entity.id ^ Game.ctx.scenario.rngseed);
				tmp_rng.Init(tinyseed);

				uint xorfamseed = tmp_rng.Generate();
				data.rng = new Xorshift();
				data.rng.Init(xorfamseed);
			}
		}
		
		/// <summary>
		/// Shared static generators, reseeded on each call. Results depend only on the input, but
		/// calls must not interleave across threads.
		/// </summary>
		private static TinyMT tmp_rng = new TinyMT();

		// For generating consistent values from an id aka being called on an outside file and getting the same stuff for saveload appearance and un/visiting status
		private static IRandom s_rand = new TinyMT();

		private static void InitSRand(int id, uint salt) {
			// Folds the salt into the high bits so salts differ from id shifts. Salt 0 seeds
			// directly with the id.
			uint i1 = salt ^ (salt << 16);
			uint tinyseed = (uint)id ^ i1;
			s_rand.Init(tinyseed);
		}
		
		public static float HashToFloat(uint value) {
			s_rand.Init(value);
			return s_rand.GenerateFloat();
		}

		public static uint Hash(uint value) {
			s_rand.Init(value);
			return s_rand.Generate();
		}
		
		public float ConvertIdToHashFloat(uint salt = 0) {
			InitSRand(entity.id, salt);
			return s_rand.GenerateFloat();
		}

		public uint ConvertIdToHashUInt(uint salt = 0) {
			InitSRand(entity.id, salt);
			return s_rand.Generate();
		}

		public float ConvertIdToHashFloat(MideTra.Math.RandomRangeF range, uint salt = 0) {
			InitSRand(entity.id, salt);
			return s_rand.Generate(range);
		}
	}
}
