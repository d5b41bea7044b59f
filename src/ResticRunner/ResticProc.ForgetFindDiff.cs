/*
 * Runs the restic forget, find and diff commands and turns their output into async streams of
 * typed results. Each method adds the subcommand and its flags to a Runner, adds shared options
 * through AddCommon, starts the process and reads standard output line by line. It calls
 * WaitAsync(true, ...) only after the output is consumed. Forget output is gathered whole and
 * parsed as one JSON array, find output is plain text where a header line sets the snapshot for
 * the file lines after it, and diff output is one JSON object per line. These are async iterators,
 * so even the null check runs only once the caller starts enumerating.
 */
using System.Collections.Immutable;
using System.Runtime.CompilerServices;
using System.Text;
using ResticCommon;
using ResticCommon.Commands;
using ResticCommon.Models;

namespace ResticRunner
{
    public partial class ResticProc : IResticProc
    {
        /// <inheritdoc/>
        public async IAsyncEnumerable<ForgetEntry> ForgetAsync(ResticConfiguration config, ResticForget args, [EnumeratorCancellation]CancellationToken cancellationToken = default)
        {
            if (config == null)
            {
                throw new ArgumentNullException(nameof(config));
            }

            // Disposed when enumeration finishes or the caller abandons it, so an early break
            // still releases the runner.
            using var r = new Runner(this, config);

            r.AddArgument("forget");
            r.AddArgument("--json");

            if (args.DryRun)
            {
                r.AddArgument("--dry-run");
            }

            // A keep rule is passed only when its value is set; KeepDaily = 7 adds "--keep-daily"
            // then "7" as two arguments.
            if (args.KeepHourly is not null)
            {
                r.AddArgument("--keep-hourly");
                r.AddArgument(args.KeepHourly.Value.ToString());
            }
            if (args.KeepDaily is not null)
            {
                r.AddArgument("--keep-daily");
                r.AddArgument(args.KeepDaily.Value.ToString());
            }
            if (args.KeepWeekly is not null)
            {
                r.AddArgument("--keep-weekly");
                r.AddArgument(args.KeepWeekly.Value.ToString());
            }
            if (args.KeepMonthly is not null)
            {
                r.AddArgument("--keep-monthly");
                r.AddArgument(args.KeepMonthly.Value.ToString());
            }
            if (args.KeepYearly is not null)
            {
                r.AddArgument("--keep-yearly");
                r.AddArgument(args.KeepYearly.Value.ToString());
            }
            // All tags go into a single comma-joined value: ["a", "b"] becomes "--keep-tag a,b".
            // KeepTags must be non-null, since its Length is read.
            if (args.KeepTags.Length > 0)
            {
                r.AddArgument("--keep-tag");
                r.AddArgument(string.Join(",", args.KeepTags));
            }

            AddCommon(r, args);

            r.Start(cancellationToken);

            var sb = new StringBuilder();
            // Lines are appended with no separator; JSON needs line breaks only as whitespace
            // between tokens, so the joined text still parses as one document.
            await foreach (var l in r.ReadOutputAsLinesAsync().WithCancellation(cancellationToken))
            {
                sb.Append(l);
            }

            if (sb.Length == 0)
            {
                // restic prints nothing when it fails: its exit code and error tell why.
                _ = await r.WaitAsync(true, cancellationToken);
            }

            // If the wait for empty output returns normally, parsing the empty string throws a
            // JsonException. A root that is not an array makes EnumerateArray throw.
            using var d = System.Text.Json.JsonDocument.Parse(sb.ToString());
            var entries = d.RootElement.EnumerateArray();
            var result = new List<ForgetEntry>();
            // Every group is converted before the first yield, so a malformed group fails before
            // the caller receives any entry.
            foreach (var entry in entries)
            {
                // A group with no "remove" or "keep" array (restic prints null for an empty one)
                // gives an empty array rather than failing; snapshots that deserialize to null are
                // dropped.
                var forgotEntries = entry.TryGetProperty("remove", out var forgotList) && forgotList.ValueKind == System.Text.Json.JsonValueKind.Array ? forgotList.EnumerateArray() : [];

                var removed = forgotEntries.Select(f => System.Text.Json.JsonSerializer.Deserialize<ResticCommon.Models.SnapshotModel>(f, ResticCommon.SourceGenerationContext.Default.SnapshotModel)).Where(sn => sn is not null).Cast<ResticCommon.Models.SnapshotModel>().ToImmutableArray();

                var keepEntries = entry.TryGetProperty("keep", out var keepList) && keepList.ValueKind == System.Text.Json.JsonValueKind.Array ? keepList.EnumerateArray() : [];

                var kept = keepEntries.Select(f => System.Text.Json.JsonSerializer.Deserialize<ResticCommon.Models.SnapshotModel>(f, ResticCommon.SourceGenerationContext.Default.SnapshotModel)).Where(sn => sn is not null).Cast<ResticCommon.Models.SnapshotModel>().ToImmutableArray();

                result.Add(new ForgetEntry { Kept = kept, Removed = removed });
            }

            foreach (var forgetEntry in result)
            {
                yield return forgetEntry;
            }

            // Reached only if the caller reads every entry; stopping early skips this wait.
            _ = await r.WaitAsync(true, cancellationToken);
        }

        /// <inheritdoc/>
        public async IAsyncEnumerable<FindFileModel> FindAsync(ResticConfiguration config, ResticFind args, [EnumeratorCancellation]CancellationToken cancellationToken = default)
        {
            if (config == null)
            {
                throw new ArgumentNullException(nameof(config));
            }

            using var r = new Runner(this, config, true);

            r.AddArgument("find");
            // Requests the long listing, whose lines ParseFindLine splits into size, modification
            // time and path (Item1, Item2, Item3 below).
            r.AddArgument("-l");

            if (args.IgnoreCase)
            {
                r.AddArgument("--ignore-case");
            }

            // A value equal to DateTimeOffset.MinValue counts as unset, so no flag is passed.
            // Bounds are sent in local time, as restic reads them, for example 2024-03-01 14:05:00.
            if (args.Newest is not null && args.Newest.Value > DateTimeOffset.MinValue)
            {
                r.AddArgument("-N");
                r.AddArgument(args.Newest.Value.LocalDateTime.ToString("yyyy-MM-dd HH:mm:ss"));
            }

            if (args.Oldest is not null && args.Oldest.Value > DateTimeOffset.MinValue)
            {
                r.AddArgument("-O");
                r.AddArgument(args.Oldest.Value.LocalDateTime.ToString("yyyy-MM-dd HH:mm:ss"));
            }

            AddCommon(r, args, false);

            // Each pattern goes in as its own positional argument after the common options.
            foreach (string pattern in args.Pattern)
            {
                r.AddArgument(pattern);
            }

            r.Start(cancellationToken);

            // Carried across lines: each header sets them and the file lines after it reuse them
            // until the next header.
            string? snapshotId = null;
            DateTimeOffset? snapshotTime = null;

            await foreach (var l in r.ReadOutputAsLinesAsync().WithCancellation(cancellationToken))
            {
                if (string.IsNullOrWhiteSpace(l))
                {
                    continue;
                }

                if (l.StartsWith("Found matching entries in snapshot "))
                {
                    // For "Found matching entries in snapshot 1a2b3c4d from 2024-03-01 14:05:00"
                    // the id is "1a2b3c4d" and the time text is "2024-03-01 14:05:00".
                    var header = l["Found matching entries in snapshot ".Length..];
                    var blocks = header.Split(" from ");

                    snapshotId = blocks[0];
                    // Parsed in the invariant culture and marked Local, so the offset comes from
                    // this machine's time zone, matching how the -N and -O bounds are sent.
                    snapshotTime = new DateTimeOffset(DateTime.SpecifyKind(DateTime.ParseExact(blocks[1], "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), DateTimeKind.Local));
                    continue;
                }

                var file = InternalResticUtils.ParseFindLine(l);

                // A file line that comes before any header throws InvalidOperationException rather
                // than yielding an entry with no snapshot.
                yield return new FindFileModel {Path = file.Item3, LastModifiedTime = file.Item2, Size = file.Item1, ShortSnapshotId = snapshotId ?? throw new InvalidOperationException("Cannot get snapshot id."), SnapshotDate = snapshotTime ?? throw new InvalidOperationException("Cannot get snapshot time.") };
            }

            _ = await r.WaitAsync(true, cancellationToken);
        }

        /// <inheritdoc/>
        public async IAsyncEnumerable<DiffMessageModel> DiffAsync(ResticConfiguration config, ResticDiff args, [EnumeratorCancellation]CancellationToken cancellationToken = default)
        {
            if (config == null)
            {
                throw new ArgumentNullException(nameof(config));
            }

            using var r = new Runner(this, config, true);

            r.AddArgument("diff");

            if (args.StatsOnly)
            {
                r.AddArgument("--quiet");
            }

            r.AddArgument("--json");

            AddCommon(r, args, true);

            // Positional order matters: the source snapshot first, then the target.
            r.AddArgument(args.SourceSnapshot);
            r.AddArgument(args.TargetSnapshot);

            r.Start(cancellationToken);

            await foreach (var l in r.ReadOutputAsLinesAsync().WithCancellation(cancellationToken))
            {
                // Each line must be a complete JSON object; a line without "message_type" makes
                // GetProperty throw KeyNotFoundException.
                using var doc = System.Text.Json.JsonDocument.Parse(l);

                var msgType = doc.RootElement.GetProperty("message_type").GetString();
                // Message types other than "change" and "statistics" are skipped without output.
                if (msgType == "change")
                {
                    // The result is returned as DiffMessageModel, and the null-forgiving operator
                    // means a JSON null here would reach the caller as null.
                    yield return System.Text.Json.JsonSerializer.Deserialize<DiffChangeModel>(doc, SourceGenerationContext.Default.DiffChangeModel)!;
                }
                else if (msgType == "statistics")
                {
                    yield return System.Text.Json.JsonSerializer.Deserialize<DiffStatisticsModel>(doc, SourceGenerationContext.Default.DiffStatisticsModel)!;
                }
            }

            _ = await r.WaitAsync(true, cancellationToken);
        }
    }
}
