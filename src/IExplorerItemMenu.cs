namespace CalsaVel.Vegas.UnifiedExplorer
{
    /// <summary>
    /// A context menu that acts on the item it is set up for.
    /// </summary>
    public interface IExplorerItemMenu
    {
        void SetupMenu(ExplorerItem context);
        void ExecuteCommand(string tagOrCommand);
    }
}
