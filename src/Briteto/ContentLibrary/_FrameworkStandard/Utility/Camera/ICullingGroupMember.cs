namespace Briteto.ContentLibrary
{
	/// <summary>
	/// An object tracked by CullingGroupData, told when its distance band or visibility changes
	/// </summary>
	public interface ICullingGroupMember
	{
		void SetState( CullingGroupData cullingGroupData, int currentDistanceBand, int previousDistanceBand, bool isVisible, bool wasVisible );
	}
}
