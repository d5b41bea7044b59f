/*
 * Runs the restic subcommands check, copy and diff as a child process and streams what they print
 * back as typed messages. Each private ReadAsync overload builds the argument list on a Runner
 * created with keepOpen, starts it, and reads its output line by line. Check and diff lines are
 * deserialized as JSON, and copy lines are matched against a text pattern. Only after the output
 * is drained does it wait for the process, with throwOnExitCode set. Because these are async
 * iterators, nothing runs until the caller starts enumerating.
 */
using System.Runtime.CompilerServices;
using System.Text.Json;
using ResticCommon;
using ResticCommon.Commands;
using ResticCommon.Models;

namespace ResticRunner;

/// <summary>
/// Interface to the restic.exe (or "restic") command-line app.
/// </summary>
/// <remarks>
/// See <see cref="RunRestic" />, <see cref="IOutputLogger" />.
/// </remarks>
public partial class ResticProc : IResticProc
{
    /// <summary>
    /// Executes restic check.
    /// </summary>
    /// <param name="config">Connection configuration for
    /// executing restic.exe.</param>
    /// <param name="args">Arguments for the operation and optional configuration
    /// for how restic.exe will be executed. (Config is
    /// only used if it is non-null and its values are populated.)</param>
    /// <param name="cancellationToken"></param>
    /// <returns>List of lines written by restic.exe.</returns>
    public IAsyncEnumerable<CheckMessageModel> CheckAsync(ResticConfiguration config, ResticCheck args,
        CancellationToken cancellationToken = default) => this.ReadAsync(config, args, cancellationToken);

    /// <summary>
    /// Overload resolution on ResticCopy selects the copy iterator, which yields one model per
    /// recognised snapshot line.
    /// </summary>
    public IAsyncEnumerable<CopyMessageModel> CopyAsync(ResticConfiguration config, ResticCopy args,
        CancellationToken cancellationToken = default) => this.ReadAsync(config, args, cancellationToken);

    /// <summary>
    /// Being an iterator, the null check and process start are deferred to the first MoveNextAsync,
    /// so a null config throws during enumeration rather than when CheckAsync is called.
    /// </summary>
    private async IAsyncEnumerable<CheckMessageModel> ReadAsync(ResticConfiguration config,
        ResticCheck args, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        // Note: `config` is not Nullable.
        if (config == null)
            throw new ArgumentNullException(nameof(config));

        using (Runner proc = new Runner(this, config, keepOpen: true))
        {
            proc.AddArgument("check"); // command
            proc.AddArgument("--json");
            // At most one read-data option is added: ReadDataAll wins over ReadDataPercent, which
            // wins over ReadDataMB. For example, percent 10 gives "--read-data-subset 10%".
            // Invariant formatting keeps the number free of culture-specific separators.
            if (args.ReadDataAll)
                proc.AddArgument("--read-data");
            else if (args.ReadDataPercent > 0)
                proc.AddArgument("--read-data-subset", FormattableString.Invariant($"{args.ReadDataPercent}%"));
            else if (args.ReadDataMB > 0)
                proc.AddArgument("--read-data-subset", FormattableString.Invariant($"{args.ReadDataMB}M"));

            proc.Start(cancellationToken);

            // WithCancellation ties the line stream to the token, and await using disposes the
            // enumerator even when the consumer stops early.
            await using (ConfiguredCancelableAsyncEnumerable<string>.Enumerator enumerator = proc.ReadOutputAsLinesAsync()
                             .WithCancellation(cancellationToken)
                             .GetAsyncEnumerator())
            {
                // Lines that deserialize to null are skipped, while malformed JSON makes
                // JsonSerializer throw and ends the enumeration.
                while (await enumerator.MoveNextAsync())
                    if (JsonSerializer.Deserialize(enumerator.Current,
                            SourceGenerationContext.Default.CheckMessageModel) is { } value)
                        yield return value;
            }

            // This is reached only after every line was yielded, so an exit-code failure surfaces
            // after the messages; a consumer that breaks early never gets here.
            await proc.WaitAsync(throwOnExitCode: true, cancellationToken);
        }
    }

    private async IAsyncEnumerable<CopyMessageModel> ReadAsync(
        ResticConfiguration config,
        ResticCopy args,
        [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        // Note: `config` is not Nullable.
        if (config == null)
            throw new ArgumentNullException(nameof(config));

        using (Runner proc = new Runner(this, config, keepOpen: true))
        {
            proc.AddArgument("copy"); // command
            // Blank or whitespace values are treated as absent, so the option is simply not
            // passed.
            if (!string.IsNullOrWhiteSpace(args.FromRepository))
                proc.AddArgument("--from-repo", args.FromRepository);
            if (!string.IsNullOrWhiteSpace(args.SnapshotId))
                proc.AddArgument(args.SnapshotId);
            // The source password goes through the environment rather than the argument list.
            if (!string.IsNullOrWhiteSpace(args.FromPassword))
                proc.AddEnvironmentVariable("RESTIC_FROM_PASSWORD", args.FromPassword);

            proc.Start(cancellationToken);

            // Copy runs without --json, so plain text lines are parsed instead. The pattern needs
            // an 8-hex-digit id, a bracketed list without nested brackets, and a timestamp with
            // fractional seconds and a numeric offset. One space-free token is then skipped before
            // user@host. Because the user group is greedy, "u@a@b" gives user "u@a" and host "b".
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(
                @"^snapshot (?<id>[0-9a-fA-F]{8}) of \[(?<folders>[^\[\]]+)\] at (?<time>\d\d\d\d-\d\d-\d\d \d\d:\d\d:\d\d.\d+ [+-]\d\d\d\d) \S+ by (?<user>.+)@(?<host>.+)$");
            await using (ConfiguredCancelableAsyncEnumerable<string>.Enumerator enumerator = proc.ReadOutputAsLinesAsync()
                             .WithCancellation(cancellationToken)
                             .GetAsyncEnumerator())
            {
                // Lines that do not match are silently dropped. The time is parsed with the
                // invariant culture so the result does not depend on the machine locale.
                while (await enumerator.MoveNextAsync())
                    if (enumerator.Current is { } line && regex.Match(line) is { Success: true } match)
                        yield return new CopyMessageModel
                        {
                            SnapshotShortId = match.Groups["id"].Value,
                            SnapshotTime = DateTimeOffset.Parse(match.Groups["time"].Value,
                                System.Globalization.CultureInfo.InvariantCulture),
                            User = match.Groups["user"].Value,
                            Host = match.Groups["host"].Value,
                        };
            }

            await proc.WaitAsync(throwOnExitCode: true, cancellationToken);
        }
    }

    private async IAsyncEnumerable<DiffMessageModel> ReadAsync(ResticConfiguration config,
        ResticDiff args, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        // Note: `config` is not Nullable.
        if (config == null)
            throw new ArgumentNullException(nameof(config));

        using (Runner proc = new Runner(this, config, keepOpen: true))
        {
            proc.AddArgument("diff"); // command
            proc.AddArgument("--json");
            if (args.MetadataChanges)
                proc.AddArgument("--metadata");
            // Exactly one or two snapshot ids are accepted, and any other count throws
            // ArgumentException. Since this is inside the using block, the Runner is disposed
            // before the process is started.
            if (args.Snapshots.Length == 1)
                proc.AddArgument(args.Snapshots[0]);
            else if (args.Snapshots.Length == 2)
            {
                proc.AddArgument(args.Snapshots[0]);
                proc.AddArgument(args.Snapshots[1]);
            }
            else
                throw new ArgumentException($"{nameof(ResticDiff)}.{nameof(ResticDiff.Snapshots)} must have 1 or 2 snapshots.", nameof(args));

            proc.Start(cancellationToken);

            await using (ConfiguredCancelableAsyncEnumerable<string>.Enumerator enumerator = proc.ReadOutputAsLinesAsync()
                             .WithCancellation(cancellationToken)
                             .GetAsyncEnumerator())
            {
                while (await enumerator.MoveNextAsync())
                    if (JsonSerializer.Deserialize(enumerator.Current,
                            SourceGenerationContext.Default.DiffMessageModel) is { } value)
                        yield return value;
            }

            // Same ordering as the other commands: exit status is checked only after all diff
            // messages were consumed.
            await proc.WaitAsync(throwOnExitCode: true, cancellationToken);
        }
    }
}
