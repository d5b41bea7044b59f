/*
 * Runs restic's forget and ls commands through a Runner and turns their JSON output into
 * ForgetEntry and StructModel values, streamed as async sequences. Each method builds the argument
 * list, calls Start, reads stdout and only then awaits WaitAsync, so the wait runs only once the
 * caller has enumerated to the end; a caller that stops early leaves the Runner to its using
 * disposal. Forget buffers the whole output and parses it as one JSON array, while Ls parses each
 * output line on its own.
 */
using ResticCommon;
using ResticCommon.Commands;
using ResticCommon.Models;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;

namespace ResticRunner;

public partial class ResticProc
{
    /// <summary>
    /// Keep options are added only when set: counts only when greater than zero and strings only
    /// when not blank. So KeepDaily 7 adds --keep-daily 7, while KeepDaily 0 adds nothing.
    /// </summary>
    public async IAsyncEnumerable<ForgetEntry> Forget(ResticConfiguration config, ResticForget args, [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        using Runner runner = new(this, config, true);
        runner.AddArgument("forget");
        AddCommon(runner, args, true);
        runner.AddArgument("--quiet");

        // A non-blank snapshot id is passed as a positional argument, ahead of the keep flags.
        if (!string.IsNullOrWhiteSpace(args.SnapshotId))
            runner.AddArgument(args.SnapshotId);

        // Keep flags
        if (args.KeepLast > 0)
            runner.AddArgument("--keep-last", args.KeepLast);

        if (!string.IsNullOrWhiteSpace(args.KeepWithin))
            runner.AddArgument("--keep-within", args.KeepWithin);

        if (args.KeepHourly > 0)
            runner.AddArgument("--keep-hourly", args.KeepHourly);

        if (!string.IsNullOrWhiteSpace(args.KeepWithinHourly))
            runner.AddArgument("--keep-within-hourly", args.KeepWithinHourly);

        if (args.KeepDaily > 0)
            runner.AddArgument("--keep-daily", args.KeepDaily);

        if (!string.IsNullOrWhiteSpace(args.KeepWithinDaily))
            runner.AddArgument("--keep-within-daily", args.KeepWithinDaily);

        if (args.KeepWeekly > 0)
            runner.AddArgument("--keep-weekly", args.KeepWeekly);

        if (!string.IsNullOrWhiteSpace(args.KeepWithinWeekly))
            runner.AddArgument("--keep-within-weekly", args.KeepWithinWeekly);

        if (args.KeepMonthly > 0)
            runner.AddArgument("--keep-monthly", args.KeepMonthly);

        if (!string.IsNullOrWhiteSpace(args.KeepWithinMonthly))
            runner.AddArgument("--keep-within-monthly", args.KeepWithinMonthly);

        if (args.KeepYearly > 0)
            runner.AddArgument("--keep-yearly", args.KeepYearly);

        if (!string.IsNullOrWhiteSpace(args.KeepWithinYearly))
            runner.AddArgument("--keep-within-yearly", args.KeepWithinYearly);

        // Each tag becomes its own --keep-tag pair, so two tags add the flag twice; a null or
        // empty array adds none.
        if (args.KeepTags?.Length > 0)
        {
            foreach (string keepTag in args.KeepTags)
                runner.AddArgument("--keep-tag", keepTag);
        }

        if (!string.IsNullOrWhiteSpace(args.Host))
            runner.AddArgument("--host", args.Host);

        if (args.Prune)
            runner.AddArgument("--prune");

        runner.Start(cancellationToken);

        StringBuilder sb = new();
        // The output is collected in full before parsing because it is deserialized as one JSON
        // list, not line by line. restic prints its "warning: running prune without a cache" on
        // stdout after the list, even with --quiet, so warning lines are left out.
        await foreach (string line in runner.ReadOutputAsLinesAsync().WithCancellation(cancellationToken))
            if (!line.StartsWith("warning: "))
                sb.AppendLine(line);

        string data = sb.ToString();
        List<ForgetEntry> forgets;
        // Blank output becomes an empty list rather than a parse error, and WaitAsync is still
        // awaited after the empty loop.
        if (string.IsNullOrWhiteSpace(data))
            forgets = [];  // No entries
        else
        {
            try
            {
                forgets = JsonSerializer.Deserialize(data, SourceGenerationContext.Default.ListForgetEntry)!;
            }
            catch (Exception ex)
            {
                // The raw output is put into the message so the text that failed to parse can be
                // seen.
                throw new InvalidOperationException("Cannot deserialize json: " + ex.Message + Environment.NewLine + "Data: " + data);
            }
        }

        foreach (ForgetEntry forgetItem in forgets)
            yield return forgetItem;

        await runner.WaitAsync(true, cancellationToken);
    }

    public async IAsyncEnumerable<StructModel> Ls(ResticConfiguration config, ResticLs args, [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        using Runner runner = new(this, config, true);
        runner.AddArgument("ls");
        runner.AddArgument("--long");
        runner.AddArgument("--json");
        AddCommon(runner, args, true);

        // Paths follow the common options as positional arguments; a null array adds none.
        if (args.Paths is not null)
        {
            foreach (string path in args.Paths)
                runner.AddArgument(path);
        }

        runner.Start(cancellationToken);
        // Each line is parsed as it arrives, so models can be yielded while restic is still
        // running.
        await foreach (string line in runner.ReadOutputAsLinesAsync().WithCancellation(cancellationToken))
        {
            StructModel model;
            try
            {
                // A line that parses to null is skipped rather than yielded.
                if ((model = JsonSerializer.Deserialize(line, SourceGenerationContext.Default.StructModel)!) is null)
                    continue;
            }
            catch (Exception ex)
            {
                // A line that fails to parse is written to debug output and skipped, so one bad
                // line does not end the listing.
                Debug.WriteLine(ex);
                continue;
            }

            yield return model;
        }

        await runner.WaitAsync(true, cancellationToken);
    }
}
