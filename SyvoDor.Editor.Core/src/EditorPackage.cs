/*
 * Declares immutable record types for the editor's operation log: two operations (setting a brief,
 * relinking a source) and the committed entry, change event and receipt that describe a commit.
 */
using System.Security.Cryptography;
using System.Text.Json;

#pragma warning disable CS8625

namespace SyvoDor.Editor.Core;

public sealed record SetBrief(string Brief) : EditorOperation;
public sealed record RelinkSource(Guid SourceId, string LocalPath, string ExpectedSha256) : EditorOperation;

public sealed record EditorChangeEvent(long Cursor, Guid OperationId, long Revision, string Actor, string Kind, DateTimeOffset Timestamp, string[] OperationTypes);
/// <summary>
/// Record equality compares the Operations array by reference, not by its contents;
/// RevertsOperationId is null unless set.
/// </summary>
public sealed record CommittedOperation(Guid Id, long BaseRevision, long Revision, string Actor, string Kind, EditorOperation[] Operations, string PayloadHash, DateTimeOffset Timestamp, Guid? RevertsOperationId = null);
public sealed record CommitReceipt(Guid OperationId, long Revision, long EventCursor, string RequestId, string PayloadHash);
