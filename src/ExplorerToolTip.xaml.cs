using System.Windows.Controls;

namespace CalsaVel.Vegas.UnifiedExplorer
{
    /// <summary>
    /// The media details of the item under the mouse.
    /// </summary>
    public partial class ExplorerToolTip : ToolTip
    {
        public ExplorerToolTip()
        {
            InitializeComponent();
        }
    }
}
