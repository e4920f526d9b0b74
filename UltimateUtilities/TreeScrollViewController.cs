/*
 * Extends the scroll view contract with an indent level per item index.
 */
namespace UltimateUtilities
{
public interface TreeScrollViewController : OptimizedScrollViewController 
{
    int GetIndentLevel(int index);
}
}
