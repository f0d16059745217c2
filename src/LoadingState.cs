/*
 * The three loading states None, Loading and Ready, in declared order.
 */
namespace CalsaVel.Vegas.UnifiedExplorer
{
    public enum LoadingState { None, Loading, Ready }
}
