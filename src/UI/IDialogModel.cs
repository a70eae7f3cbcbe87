/*
 * Marks the data type that a dialog controller and its view share.
 */
namespace Game.UI
{
    public interface IDialogModel
    {
    }
}
