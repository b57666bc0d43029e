/*
 * Callbacks for each quest lifecycle event, plus GetGUID, which returns an int identifier.
 */
namespace Briteto.ContentLibrary.QuestModule
{
	public interface IQuestEventHandler
	{
		void OnQuestBegun();

		void OnQuestCompleted();

		void OnQuestObjectiveAlreadyCompleted();

		void OnQuestObjectiveCompleted();

		void OnQuestFailed();

		void OnQuestDisabled();

		void OnQuestAvailable();

		void OnQuestHandedIn();

		int GetGUID();
	}
}
