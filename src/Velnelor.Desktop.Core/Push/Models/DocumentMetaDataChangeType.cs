/*
 * Eighteen metadata change kinds with implicit values 0 to 17 in declaration order, so inserting
 * or reordering members shifts every later value. Any case-sensitive name lookup must match this
 * lower camel casing.
 */
namespace Velnelor.Desktop.Core.Push.Models
{
    public enum DocumentMetaDataChangeType
    {
        documentUpdated, 
        objectUpdated,
        documentCheckedOut,
        documentUndoCheckOut,
        commentCreated,
        commentDeleted,
        approvalAssignmentAdded,
        objectDeleted,
        objectCreated,
        approvalAssignmentCompleted,
        approvalCompleted,
        documentMoved,
        approvalUpdated,
        documentVersionDeleted,
        documentPublished,
        documentUnpublished,
        documentRenamed,
        documentVersionNoteChanged
    }
}
