/*
 * Contract that pairs a check against a tk2dSpriteCollectionData with a parameterless ForceBuild
 * method.
 */
namespace tk2dRuntime
{
	public interface ISpriteCollectionForceBuild
	{
		bool UsesSpriteCollection(tk2dSpriteCollectionData spriteCollection);

		void ForceBuild();
	}
}
