/*
 * Two explorer items match when their titles match at every level up the parent chain; two nulls
 * also match.
 */
namespace CalsaVel.Vegas.UnifiedExplorer
{
    public class ExplorerItemCompare
    {
        public static bool AreEqualByPath(ExplorerItem lhs, ExplorerItem rhs)
        {
            if (lhs == null || rhs == null)
                return lhs == rhs;

            return lhs.Title.Equals(rhs.Title) && AreEqualByPath(lhs.Parent, rhs.Parent);
        }


    }
}
