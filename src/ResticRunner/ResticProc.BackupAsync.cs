/*
 * Builds a restic backup command line from a ResticBackup argument set, runs it, and streams its
 * JSON output back as typed backup message models. The nested AsyncStreamReader turns a text
 * reader into an async sequence of lines by acting as its own enumerator. BackupAsync adds the
 * backup options in a fixed order with the paths last, starts the process, then reads output lines
 * and picks a model for each from its "message_type" property. After each output line it turns any
 * collected error text into error or warning models, and once output ends it awaits the process.
 */
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Xml;

using ResticCommon;
using ResticCommon.Commands;
using ResticCommon.Models;

namespace ResticRunner;

public partial class ResticProc : IResticProc
{
    private partial class Runner : IDisposable
    {
        private partial class AsyncStreamReader : IAsyncEnumerable<string>, IAsyncEnumerator<string>, IAsyncDisposable
        {
            /// <summary>
            /// Returns this same instance rather than a new enumerator, so the reader position is
            /// shared: a second enumeration continues where the first stopped, and the token passed
            /// here replaces any earlier one.
            /// </summary>
            public IAsyncEnumerator<string> GetAsyncEnumerator(CancellationToken cancellationToken = new CancellationToken())
            {
                _cancellationToken = cancellationToken;
                return this;
            }

            public async ValueTask<bool> MoveNextAsync()
            {
                _currentLine = await _reader
                    .ReadLineAsync(_cancellationToken);

                // ReadLineAsync gives null only at end of stream, which ends the sequence; an
                // empty line still comes through as an item.
                return _currentLine != null;
            }
        }
    }

    public async IAsyncEnumerable<BackupMessageModel> BackupAsync(
        ResticConfiguration config,
        ResticBackup args,
        [EnumeratorCancellation] CancellationToken cancellationToken = default
    )
    {
        // The using declaration disposes the runner when enumeration finishes or when the consumer
        // stops early.
        using var runner = new Runner(this, config, true);

        runner.AddArgument("backup");
        AddCommon(runner, args, true);
        
        if (args.DryRun)
        {
            runner.AddArgument("-n");
        }

        if (args.Force)
        {
            runner.AddArgument("-f");
        }

        if (args.NoScan)
        {
            runner.AddArgument("--no-scan");
        }

        if (args.OneFileSystem)
        {
            runner.AddArgument("-x");
        }

        if (args.UseFsSnapshot)
        {
            runner.AddArgument("--use-fs-snapshot");
        }

        if (args.Exclude is { Length: > 0 })
        {
            foreach (var exclude in args.Exclude)
            {
                runner.AddArgument("--exclude");
                runner.AddArgument(exclude);
            }
        }

        if (args.IExclude is { Length: > 0 })
        {
            foreach (var exclude in args.IExclude)
            {
                runner.AddArgument("--iexclude");
                runner.AddArgument(exclude);
            }
        }

        if (!string.IsNullOrWhiteSpace(args.ExcludeFile))
        {
            runner.AddArgument("--exclude-file");
            runner.AddArgument(args.ExcludeFile);
        }

        if (!string.IsNullOrWhiteSpace(args.IExcludeFile))
        {
            runner.AddArgument("--iexclude-file");
            runner.AddArgument(args.IExcludeFile);
        }

        if (!string.IsNullOrWhiteSpace(args.ExcludeLargerThan))
        {
            runner.AddArgument("--exclude-larger-than");
            runner.AddArgument(args.ExcludeLargerThan);
        }

        if (args.ExcludeCaches)
        {
            runner.AddArgument("--exclude-caches");
        }

        if (!string.IsNullOrWhiteSpace(args.Host))
        {
            runner.AddArgument("-H");
            runner.AddArgument(args.Host);
        }

        // On these nullable values a null compares as false, so null, zero and negative values all
        // leave the flag out; XmlConvert writes the number with culture-independent digits.
        if (args.ReadConcurrency > 0)
        {
            runner.AddArgument("--read-concurrency");
            runner.AddArgument(XmlConvert.ToString(args.ReadConcurrency.Value));
        }

        if (args.PackSize > 0)
        {
            runner.AddArgument("--pack-size");
            runner.AddArgument(XmlConvert.ToString(args.PackSize.Value));
        }

        if (args.LimitUpload > 0)
        {
            runner.AddArgument("--limit-upload");
            runner.AddArgument(XmlConvert.ToString(args.LimitUpload.Value));
        }

        if (args.LimitDownload > 0)
        {
            runner.AddArgument("--limit-download");
            runner.AddArgument(XmlConvert.ToString(args.LimitDownload.Value));
        }

        if (args.UploadConcurrency > 0)
        {
            // The backend prefix before the first colon names the option, e.g. "s3:host/bucket"
            // gives "-o s3.connections=4". A plain path like "/srv/repo" has no colon, stays whole
            // and fails the letter-or-digit check, and "C:\repo" gives "C", which the length check
            // rejects.
            var name = config.Repository.Split(':').FirstOrDefault();

            if (!string.IsNullOrWhiteSpace(name) && name.Length >= 2)
            {
                // Does not contain ':' or '+'.
                if (name.All(char.IsLetterOrDigit))
                {
                    runner.AddArgument("-o");
                    runner.AddArgument(FormattableString.Invariant($"{name}.connections={args.UploadConcurrency.Value}"));
                }
            }
        }

        // Paths go after every option.
        if (args.Paths is { Length: > 0 })
        {
            foreach (var path in args.Paths)
            {
                runner.AddArgument(path);
            }
        }

        // Start comes only after all arguments have been added.
        runner.Start(cancellationToken);

        await foreach (var line in runner
                           .ReadOutputAsLinesAsync()
                           .WithCancellation(cancellationToken))
        {
            // Blank lines are skipped because JsonDocument.Parse throws on them.
            if (string.IsNullOrWhiteSpace(line))
            {
                continue;
            }

            // The document is disposed at the end of each loop pass, after the model has been
            // deserialized from it.
            using var lineData = JsonDocument.Parse(line);

            // GetProperty throws if a line lacks "message_type"; a type not matched below yields
            // nothing, but error text is still checked for that line.
            var messageType = lineData.RootElement.GetProperty("message_type").GetString();

            if (messageType == "status")
            {
                yield return lineData
                    .Deserialize(SourceGenerationContext.Default.BackupStatusModel);
            }
            else if (messageType == "error")
            {
                yield return lineData
                    .Deserialize(SourceGenerationContext.Default.BackupErrorMessageModel);
            }
            else if (messageType == "warning")
            {
                yield return lineData
                    .Deserialize(SourceGenerationContext.Default.BackupWarningMessageModel);
            }
            else if (messageType == "summary")
            {
                yield return lineData
                    .Deserialize(SourceGenerationContext.Default.BackupSummaryModel);
            }

            // Error text is fetched after every output line, so errors and warnings are yielded
            // between the progress messages.
            var errors = runner.ExtractErrors();

            if (!string.IsNullOrWhiteSpace(errors))
            {
                using var sr = new StringReader(errors);

                while (sr.ReadLine() is { } errorLine)
                {
                    // Lines that begin like a JSON object are read as structured error messages.
                    if (errorLine.StartsWith("{\""))
                    {
                        yield return JsonSerializer
                            .Deserialize(errorLine, SourceGenerationContext.Default.BackupErrorMessageModel);
                    }
                    else if (errorLine.StartsWith("Warning:", StringComparison.OrdinalIgnoreCase))
                    {
                        // "Warning:" is eight characters, so "WARNING: disk slow" becomes "disk
                        // slow"; the prefix match ignores case.
                        yield return
                            new BackupWarningMessageModel { Message = errorLine[8..].Trim(), };
                    }
                    else
                    {
                        // Any other text becomes an error message as it stands.
                        yield return new BackupErrorMessageModel { Message = errorLine, };
                    }
                }
            }
        }

        // Runs after the output stream has ended.
        await runner.WaitAsync(true, cancellationToken);
    }
}
