/*
 * Runs the backup tool's list, prune and restore operations as a child process per call and
 * streams its output back as async sequences. Each method follows the same order: create a Runner,
 * add the subcommand and its arguments, call Start, read output lines, then await WaitAsync.
 * Listing and restore decode each output line as one JSON object and map it to model types, while
 * prune passes lines through untouched. Because every method is an async iterator, no process
 * starts until the caller begins enumerating.
 */
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using Microsoft.Win32;
using ResticCommon;
using ResticCommon.Commands;
using ResticCommon.Models;
using static ResticCommon.Commands.LoggingExt;

namespace ResticRunner;

public partial class ResticProc : ResticRunner.IResticProc
{
    public async IAsyncEnumerable<StructModel> ListAsync(ResticConfiguration config, ResticLs args, [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        if (config == null) throw new ArgumentNullException(nameof(config));

        // Makes the path absolute for the tool. For example, "home/user" becomes "/home/user",
        // while null stays null. An empty string also becomes "/", so it passes the whitespace
        // check below and is sent as the argument "/".
        string? Fix(string? path) => (path != null && !path.StartsWith("/")) ? $"/{path}" : path;

        // Disposed by the using declaration when the iterator finishes or the caller stops early.
        // If the caller stops early, the WaitAsync call at the end is never reached.
        using var runner = new Runner(this, config, true);

        runner.AddArgument("ls");
        AddCommon(runner, args, true);
        if (args.Recursive) runner.AddArgument("--recursive");
        // For ls the snapshot comes after the common options and the recursive flag, and the
        // optional path comes after the snapshot.
        runner.AddArgument(args.Snapshot);
        if (!String.IsNullOrWhiteSpace(Fix(args.Path))) runner.AddArgument(Fix(args.Path)!);

        // The process is started only after every argument has been added, so arguments must not
        // be added past this point.
        runner.Start(cancellationToken);

        await foreach (var line in runner.ReadOutputAsLinesAsync().WithCancellation(cancellationToken))
        {
            if (String.IsNullOrWhiteSpace(line)) continue;

            // Each non-blank line must be one complete JSON object carrying a "struct_type"
            // property. GetProperty throws if that property is missing, which ends the enumeration
            // with an exception.
            var json = JsonDocument.Parse(line);
            var typeStr = json.RootElement.GetProperty("struct_type").GetString();
            // Only "snapshot" and "node" records are yielded; lines with any other struct_type are
            // silently dropped.
            if (typeStr == "snapshot")
            {
                yield return JsonSerializer.Deserialize<SnapshotModel>(json, SourceGenerationContext.Default.SnapshotModel)!;
            }
            else if (typeStr == "node")
            {
                yield return JsonSerializer.Deserialize<NodeModel>(json, SourceGenerationContext.Default.NodeModel)!;
            }
        }

        // Reached only if the caller enumerates the whole sequence, after the last output line has
        // been consumed.
        await runner.WaitAsync(true, cancellationToken);
    }

    public async IAsyncEnumerable<string> PruneCommandAsync(ResticConfiguration config, ResticPrune args, [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        using var runner = new Runner(this, config, true);
        runner.AddArgument("prune");
        AddCommon(runner, args, true);

        runner.Start(cancellationToken);

        // Lines are forwarded exactly as read, including blank ones, with no JSON parsing.
        await foreach (var line in runner.ReadOutputAsLinesAsync().WithCancellation(cancellationToken))
            yield return line;

        await runner.WaitAsync(true, cancellationToken);
    }

    public async IAsyncEnumerable<RestoreMessageModel> RestoreAsync(ResticConfiguration config, ResticRestore args, [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        using var runner = new Runner(this, config, true);

        runner.AddArgument("restore");
        // Unlike ls, the snapshot is added here before the common options.
        runner.AddArgument(args.Snapshot);
        AddCommon(runner, args, true);
        // Each pattern gets its own flag pair, so two includes produce "--include a --include b";
        // an empty list adds nothing.
        if (args.Include.Any())
            foreach (var item in args.Include)
                runner.AddArgument("--include", item);
        if (args.Exclude.Any())
            foreach (var item in args.Exclude)
                runner.AddArgument("--exclude", item);
        // If both Local and Target are set, two "--target" pairs are sent, with the Local
        // directory first.
        if (args.Local != null) runner.AddArgument("--target", args.Local.Directory);
        if (!String.IsNullOrWhiteSpace(args.Target)) runner.AddArgument("--target", args.Target);

        runner.Start(cancellationToken);

        await foreach (var line in runner.ReadOutputAsLinesAsync().WithCancellation(cancellationToken))
        {
            if (String.IsNullOrWhiteSpace(line)) continue;

            JsonDocument json;
            // Unparseable lines are logged and skipped so that one bad line does not stop the
            // restore stream.
            try
            {
                json = JsonDocument.Parse(line);
            }
            catch (JsonException)
            {
                Log($"Received bad JSON from restore:\n{line}");
                continue;
            }

            // One restore message is yielded per recognised property, not per line. For example,
            // {"percent_done":0.5,"total_files":10} yields two status messages, one with only
            // PercentDone 0.5 and one with only TotalFiles 10, so consumers must merge fields
            // themselves.
            foreach (var item in json.RootElement.EnumerateObject())
                switch (item.Name)
                {
                    case "current_files":
                        // Values of the wrong JSON kind yield nothing for that property. Null
                        // entries inside the array are dropped before the list is built.
                        if (item.Value.ValueKind == JsonValueKind.Array)
                            yield return new()
                            {
                                MessageType = RestoreMessageModel.MessageTypes.status,
                                CurrentFiles = item.Value.EnumerateArray().Select(q => q.GetString()).Where(q => q != null).Cast<string>().ToList()
                            };
                        break;

                    case "percent_done":
                        if (item.Value.ValueKind == JsonValueKind.Number)
                            yield return new()
                            {
                                MessageType = RestoreMessageModel.MessageTypes.status,
                                PercentDone = item.Value.GetDecimal()
                            };
                        break;

                    // GetInt64 throws if the number is fractional or out of range, so these
                    // integer fields rely on the tool writing whole numbers.
                    case "total_files":
                        if (item.Value.ValueKind == JsonValueKind.Number)
                            yield return new()
                            {
                                MessageType = RestoreMessageModel.MessageTypes.status,
                                TotalFiles = item.Value.GetInt64()
                            };
                        break;

                    case "files_restored":
                        if (item.Value.ValueKind == JsonValueKind.Number)
                            yield return new()
                            {
                                MessageType = RestoreMessageModel.MessageTypes.status,
                                FilesRestored = item.Value.GetInt64()
                            };
                        break;

                    case "total_bytes":
                        if (item.Value.ValueKind == JsonValueKind.Number)
                            yield return new()
                            {
                                MessageType = RestoreMessageModel.MessageTypes.status,
                                TotalBytes = item.Value.GetInt64()
                            };
                        break;

                    case "bytes_restored":
                        if (item.Value.ValueKind == JsonValueKind.Number)
                            yield return new()
                            {
                                MessageType = RestoreMessageModel.MessageTypes.status,
                                BytesRestored = item.Value.GetInt64()
                            };
                        break;

                    // Read as a 32-bit int, so a fractional value or one above int.MaxValue throws
                    // instead of being truncated.
                    case "seconds_elapsed":
                        if (item.Value.ValueKind == JsonValueKind.Number)
                            yield return new()
                            {
                                MessageType = RestoreMessageModel.MessageTypes.status,
                                SecondsElapsed = item.Value.GetInt32()
                            };
                        break;

                    // The success, ignored and error cases differ only in MessageType; each
                    // carries its file names in FilesProcessed.
                    case "success":
                        if (item.Value.ValueKind == JsonValueKind.Array)
                            yield return new()
                            {
                                MessageType = RestoreMessageModel.MessageTypes.success,
                                FilesProcessed = item.Value.EnumerateArray().Select(q => q.GetString()).Where(q => q != null).Cast<string>().ToList()
                            };
                        break;

                    case "ignored":
                        if (item.Value.ValueKind == JsonValueKind.Array)
                            yield return new()
                            {
                                MessageType = RestoreMessageModel.MessageTypes.ignored,
                                FilesProcessed = item.Value.EnumerateArray().Select(q => q.GetString()).Where(q => q != null).Cast<string>().ToList()
                            };
                        break;

                    case "error":
                        if (item.Value.ValueKind == JsonValueKind.Array)
                            yield return new()
                            {
                                MessageType = RestoreMessageModel.MessageTypes.error,
                                FilesProcessed = item.Value.EnumerateArray().Select(q => q.GetString()).Where(q => q != null).Cast<string>().ToList()
                            };
                        break;

                    // EnumerateObject throws if "summary" is not an object. A missing field falls
                    // back to 0 through FirstOrDefault; for example, total_duration 2.5 gives a
                    // Duration of 2.5 seconds, and no total_duration gives TimeSpan.Zero. Note
                    // that total_files_processed fills TotalFiles here, the same property that
                    // status messages fill from total_files.
                    case "summary":
                        var summaryFields = item.Value.EnumerateObject();
                        yield return new()
                        {
                            MessageType = RestoreMessageModel.MessageTypes.summary,

                            Duration = TimeSpan.FromSeconds(summaryFields.Where(q => q.Name == "total_duration").Select(q => q.Value.GetDouble()).FirstOrDefault()),
                            FilesNew = summaryFields.Where(q => q.Name == "files_new").Select(q => q.Value.GetInt32()).FirstOrDefault(),
                            FilesSkipped = summaryFields.Where(q => q.Name == "files_skipped").Select(q => q.Value.GetInt32()).FirstOrDefault(),
                            FilesChanged = summaryFields.Where(q => q.Name == "files_changed").Select(q => q.Value.GetInt32()).FirstOrDefault(),
                            FilesUnmodified = summaryFields.Where(q => q.Name == "files_unmodified").Select(q => q.Value.GetInt32()).FirstOrDefault(),
                            TotalFiles = summaryFields.Where(q => q.Name == "total_files_processed").Select(q => q.Value.GetInt32()).FirstOrDefault()
                        };
                        break;

                    // Any property name not listed above, including ones such as a message type
                    // tag, reaches this branch. It calls DebugHandler.Assert with false and the
                    // name, and yields nothing.
                    default:
                        DebugHandler.Assert(false, $"{item.Name} Not handled");
                        break;
                }
        }

        // As in the other methods, this runs only after the caller has read every line.
        await runner.WaitAsync(true, cancellationToken);
    }
}
