/*
 * Applies multiplier and delta once the quest with the given id is completed.
 */
namespace Game.Systems.Values
{
    public class QuestCompleteModifier : AbstractMultiplierDeltaModifier
    {
        public string id;

        protected override bool IsActive()
        {
            bool complete = Game.ctx.quest.IsQuestCompleted(id);
            return complete;
        }
    }
}
