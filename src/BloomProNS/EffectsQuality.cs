/*
 * Four effect quality levels, where High is zero and Fastest is three.
 */
namespace BloomProNS {
	public enum EffectsQuality {
		High,
		Normal,
		Fast,
		Fastest
	}
}
