using MideTra.Math;

namespace Game.Services.Settings {
	public class TrackFilter
	{
		public FloatMapper hourofday;
		public FloatMapper floorview;

		/// <summary>
		/// Volume is the product of the two curves, so either curve at zero mutes the track. For
		/// example, 0.5 by hour times 0.8 by floor gives 0.4.
		/// </summary>
		public float GetTrackVolume(float hourofday, float floorview)
		{
			float horPart = this.hourofday.Eval(hourofday);
			float verPart = this.floorview.Eval(floorview);
			float vol = horPart * verPart;
			return vol;
		}
	}

	public class AudioSettings
	{
		public FloatMapper musiczoomvolume;
		public System.Collections.Generic.List<TrackFilter> musictracks;
    }
}
