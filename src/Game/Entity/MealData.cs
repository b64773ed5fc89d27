/*
 * Plain record of one meal's id, mass, radius and kind.
 */
namespace Game.Entity
{
	public class MealData
	{
		public int id;
		public float mass;
		public float radius;
		public EMeal type;
	}
}
