/*
 * Exposes the keyboard handler an object provides.
 */
namespace Game.Services.Input
{
    public interface IKeyboardHandler
    {
        KeyboardHandler GetKeyHandler();
    }
}
