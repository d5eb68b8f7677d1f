/*
 * Internal two-value enumeration distinguishing a prepared store commit from a committed one.
 */
namespace SyvoDor.Editor.Core;

internal enum StoreCommitStage
{
    Prepared,
    Committed
}
