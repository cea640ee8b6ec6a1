/*
 * Abstract hook whose subclasses must supply the Exit behavior.
 */
namespace EldaVan.Nana
{
    public abstract class ExitGameAction
    {
        public abstract void Exit();
    }
}
