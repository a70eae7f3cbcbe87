/*
 * Step function read from data: each key (ascending) starts a step that holds the value at the
 * same index until the next key; the last step holds from its key upwards.
 */
using System.Collections.Generic;

namespace MideTra.Math
{
	public class StepFunctionMapper
	{
		public List<float> keys = new List<float>();
		public List<float> values = new List<float>();
	}
}
