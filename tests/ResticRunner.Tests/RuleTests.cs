/*
 * Checks, without starting restic, the rules that the jobs rest on: how ResticException turns
 * restic's exit codes into typed exceptions, how a line of restic find's text output is split, and
 * how the source-generated JSON contracts read and write keys, restore messages, forget groups and
 * nodes. Each test works only on literal input.
 */
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;
using ResticCommon;
using ResticCommon.Models;
using Xunit;

namespace ResticRunner.Tests;

/// <summary>
/// The rules that the jobs rest on, without restic.
/// </summary>
public class RuleTests
{
    [Fact]
    public void ThrowIfFatalError_MapsResticsExitCodes()
    {
        // Exit code 0 throws nothing.
        ResticException.ThrowIfFatalError(0, null);
        // 3: the snapshot was saved, but some source files could not be read.
        ResticException.ThrowIfFatalError(3, "partial");

        // The text passed in becomes the exception's message.
        Assert.Equal("gone", Assert.Throws<ResticRepositoryDoesNotExistException>(() => ResticException.ThrowIfFatalError(10, "gone")).Message);
        // With null text, code 11 gets a default message.
        Assert.Equal("Lock failed.", Assert.Throws<ResticLockFailedException>(() => ResticException.ThrowIfFatalError(11, null)).Message);
        Assert.Throws<ResticWrongPasswordException>(() => ResticException.ThrowIfFatalError(12, "pw"));
        Assert.Throws<ResticInterruptedException>(() => ResticException.ThrowIfFatalError(130, "stop"));
        // Any other non-zero code, here 1, gives the base ResticException, which keeps the code
        // and a default message naming it.
        var other = Assert.Throws<ResticException>(() => ResticException.ThrowIfFatalError(1, null));
        Assert.Equal((1, "Restic exited with exit code 1."), (other.ExitCode, other.Message));
    }

    [Fact]
    public void ParseFindLine_SplitsSizeTimeAndPath()
    {
        // The fields are mode, owner, group, size, date, time and path; everything after the time
        // is the path, inner space included.
        var (size, time, path) = InternalResticUtils.ParseFindLine("-rw-r--r--  1000  1000  12345 2026-12-13 16:06:43 /data/a file.txt");

        Assert.Equal(12345, size);
        // The line carries no offset, so the time is read as local time.
        Assert.Equal(new DateTimeOffset(new DateTime(2026, 12, 13, 16, 6, 43, DateTimeKind.Local)), time);
        Assert.Equal("/data/a file.txt", path);
        // The line that restic prints before each snapshot's matches doesn't fit the format and
        // throws.
        Assert.Throws<FormatException>(() => InternalResticUtils.ParseFindLine("Found matching entries in snapshot 0a9e9c2b from 2026-12-13 16:06:44"));
    }

    [Fact]
    public void KeyModel_ReadsAndWritesResticsLocalCreationTime()
    {
        // restic writes created as a local wall-clock time with no offset.
        const string json = """[{"current":true,"id":"8fcd","userName":"root","hostName":"vm","created":"2026-12-13 16:06:39"}]""";

        var key = Assert.Single(JsonSerializer.Deserialize<KeyModel[]>(json, SourceGenerationContext.Default.Options));

        Assert.Equal(("8fcd", true, "root", "vm"), (key.Id, key.IsCurrent, key.UserName, key.HostName));
        Assert.Equal(new DateTimeOffset(new DateTime(2026, 12, 13, 16, 6, 39, DateTimeKind.Local)), key.DateCreated);
        // Serializing writes the time back in restic's own format.
        Assert.Contains("\"created\":\"2026-12-13 16:06:39\"", JsonSerializer.Serialize(key, SourceGenerationContext.Default.KeyModel));
        // userName is required by the contract.
        Assert.Throws<JsonException>(() => JsonSerializer.Deserialize("""{"id":"8fcd"}""", SourceGenerationContext.Default.KeyModel));
    }

    [Fact]
    public void Context_ReadsAndWritesTheGeneratedContracts()
    {
        var context = SourceGenerationContext.Default;
        var status = JsonSerializer.Deserialize("""{"message_type":"status","seconds_elapsed":2,"percent_done":0.5,"total_files":5,"files_restored":2,"total_bytes":18,"bytes_restored":9}""", context.RestoreStatusModel);
        var groups = JsonSerializer.Deserialize("""[{"tags":null,"host":"vm","paths":["/data"],"keep":[{"id":"4067","short_id":"40","hostname":"vm"}],"remove":null,"reasons":[]}]""", context.ListForgetEntry);
        var error = JsonSerializer.Deserialize("""{"message_type":"error","error":{"message":"denied","op":"open"},"during":"restore","item":"/a"}""", (JsonTypeInfo<RestoreErrorMessageModel>)context.GetTypeInfo(typeof(RestoreErrorMessageModel)));

        // seconds_remaining is absent from the input, so it stays null.
        Assert.Equal((5L, 2L, 18L, 9L, 0.5, 2.0, null), (status.TotalFiles, status.FilesRestored, status.TotalBytes, status.BytesRestored, status.PercentDone, status.SecondsElapsed, status.SecondsRemaining));
        // Output uses snake_case names, leaves message_type out and writes a null
        // seconds_remaining.
        Assert.Equal("""{"total_files":5,"files_restored":2,"total_bytes":18,"bytes_restored":9,"percent_done":0.5,"seconds_elapsed":2,"seconds_remaining":null}""", JsonSerializer.Serialize(status, context.RestoreStatusModel));
        var group = Assert.Single(groups);
        // "remove": null stays null rather than becoming an empty list.
        Assert.Equal(("vm", "4067", null), (group.Host, group.Keep.Single().Id, group.Remove));
        Assert.StartsWith("""[{"tags":null,"host":"vm","paths":["/data"],"keep":[{"id":"4067",""", JsonSerializer.Serialize(groups, context.ListForgetEntry));
        // Error fields that have no property, such as op, land in ExtensionData.
        Assert.Equal(("denied", "open", "restore", "/a"), (error.Error.Message, error.Error.ExtensionData["op"].GetString(), error.During, error.Item));
        // Mtime is written in ISO 8601 with its offset.
        Assert.Equal("""{"name":"a","type":"file","path":"/a","size":3,"mtime":"2026-12-13T16:06:43+00:00"}""", JsonSerializer.Serialize(new NodeModel { Name = "a", Type = "file", Path = "/a", Size = 3, Mtime = new DateTimeOffset(2026, 12, 13, 16, 6, 43, TimeSpan.Zero) }, context.NodeModel));
    }
}
