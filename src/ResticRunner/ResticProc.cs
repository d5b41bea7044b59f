/*
 * Runs the restic command-line program for each public method: a Runner is built for one restic
 * process, the method adds a subcommand and its flags, starts the process and turns its standard
 * output into models, plain strings or a raw stream. The repository location and password reach
 * restic through environment variables that the Runner sets. Most commands also get the shared
 * flags from AddCommon, which depend on UseCache and UseLock. The Runner needs a fixed call order:
 * add arguments and environment, Start, read output, then WaitAsync, which checks the exit code
 * and raises an error built from captured standard error. Streaming methods yield each item as it
 * arrives and check the exit code only after the output ends, so a caller that stops enumerating
 * early never reaches that check.
 */
using ResticCommon;
using ResticCommon.Commands;
using ResticCommon.Models;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;
using System.Threading;
using System.Threading.Tasks;

namespace ResticRunner
{
  public partial class ResticProc : IResticProc
  {
    /// <summary>
    /// Read only by AddCommon, where false adds --no-cache; Init, Unlock and Tag do not call
    /// AddCommon, so they ignore it.
    /// </summary>
    public bool UseCache { get; }

    /// <summary>
    /// Read only by AddCommon: false adds --no-lock, and true adds --retry-lock=30s so restic waits
    /// up to 30 seconds for a lock held by another process.
    /// </summary>
    public bool UseLock { get; }

    public ResticProc(bool useCache, bool useLock)
    {
      UseCache = useCache;
      UseLock = useLock;
    }

    /// <summary>
    /// Hook that Runner.Start calls after the Process object is built and before it starts, so a
    /// subclass can still change it.
    /// </summary>
    protected virtual void OnProcessCreated(Process process) { }

    /// <summary>
    /// Hook that Runner.Start calls right after the process has started.
    /// </summary>
    protected virtual void OnProcessStarted(Process process) { }

    /// <summary>
    /// Init takes no AddCommon flags, so the output is plain text rather than JSON and the
    /// repository id has to be parsed from a text line.
    /// </summary>
    public async Task<InitResultModel> Init(ResticConfiguration config, ResticInit args, CancellationToken cancellationToken = default)
    {
      ArgumentNullException.ThrowIfNull(config);
      using Runner runner = new(this, config);
      runner.AddArgument("init");
      if (!string.IsNullOrWhiteSpace(args.FromRepository))
      {
        runner.AddArgument("--from-repo", args.FromRepository);
      }
      if (!string.IsNullOrWhiteSpace(args.FromPassword))
      {
        runner.AddEnvironmentVariable("RESTIC_FROM_PASSWORD", args.FromPassword);
      }
      if (args.CopyChunkerParams)
      {
        runner.AddArgument("--copy-chunker-params");
      }
      // Stays null if no output line matches the expected shape; the result then carries a null
      // ResticRepoId rather than an error.
      string resticRepoId = null;
      runner.Start(cancellationToken);
      await foreach (string output in runner.ReadOutputAsLinesAsync())
      {
        if (output.StartsWith("created restic repository ", StringComparison.OrdinalIgnoreCase))
        {
          // 26 is the length of the prefix "created restic repository ", so the id starts right
          // after it.
          const int start = 26;
          int end = output.IndexOf(' ', start);
          // The id is accepted only if the next space is exactly 10 characters on, e.g. "created
          // restic repository 1a2b3c4d5e at /repo" gives end 36 and 36 - 26 = 10, so "1a2b3c4d5e"
          // is taken.
          if ((end - start) == 10)
          {
            resticRepoId = output.Substring(start, 10);
          }
        }
      }
      // The exit code is checked before KeyList runs, so a failed init throws here instead of
      // surfacing as an error from listing keys.
      await runner.WaitAsync(true, cancellationToken);
      // A fresh repository has the key made by init, so the first listed key's id is returned; an
      // empty list gives a null KeyId.
      var keys = await KeyList(config, new ResticKeyList(), cancellationToken).ToArrayAsync(cancellationToken);
      return new InitResultModel
      {
        ResticRepoId = resticRepoId,
        KeyId = keys.FirstOrDefault()?.Id,
      };
    }

    public async Task<StatsOnRawDataModel> StatsOnRawData(ResticConfiguration config, ResticStats args, CancellationToken cancellationToken = default)
    {
      ArgumentNullException.ThrowIfNull(config);
      using Runner runner = new(this, config);
      runner.AddArgument("stats");
      runner.AddArgument("--mode=raw-data");
      AddCommon(runner, args);
      StatsOnRawDataModel stats = null;

      if (!string.IsNullOrWhiteSpace(args.Snapshot))
      {
        runner.AddArgument(args.Snapshot);
      }

      runner.Start(cancellationToken);
      // Every line is parsed as a full stats object and each one replaces the previous, so the
      // last line wins.
      await foreach (string item in runner.ReadOutputAsLinesAsync().WithCancellation(cancellationToken))
      {
        stats = JsonSerializer.Deserialize(item, ResticCommon.SourceGenerationContext.Default.StatsOnRawDataModel);
      }
      await runner.WaitAsync(true, cancellationToken);
      // Reached only after a successful exit, so this covers a process that exited without error
      // but printed no lines.
      if (stats == null)
      {
        throw new ResticException("Stats not received.");
      }
      return stats;
    }

    public async Task<StatsOnRestoreSizeModel> StatsOnRestoreSize(ResticConfiguration config, ResticStats args, CancellationToken cancellationToken = default)
    {
      ArgumentNullException.ThrowIfNull(config);
      using Runner runner = new(this, config);
      runner.AddArgument("stats");
      runner.AddArgument("--mode=restore-size");
      AddCommon(runner, args);
      StatsOnRestoreSizeModel stats = null;

      string snapshot = args.Snapshot;
      // Unlike the other stats modes, restore-size always passes a snapshot, using "latest" when
      // none is given.
      if (string.IsNullOrWhiteSpace(snapshot)) { snapshot = "latest"; }

      runner.AddArgument(snapshot);

      runner.Start(cancellationToken);
      await foreach (string item in runner.ReadOutputAsLinesAsync().WithCancellation(cancellationToken))
      {
        if (item != null)
        {
          stats = JsonSerializer.Deserialize(item, ResticCommon.SourceGenerationContext.Default.StatsOnRestoreSizeModel);
        }
      }
      await runner.WaitAsync(true, cancellationToken);
      if (stats == null)
      {
        throw new ResticException("Stats not received.");
      }
      return stats;
    }

    public async Task<StatsOnFilesByContentModel> StatsOnFilesByContent(ResticConfiguration config, ResticStats args, CancellationToken cancellationToken = default)
    {
      ArgumentNullException.ThrowIfNull(config);
      using Runner runner = new(this, config);
      runner.AddArgument("stats");
      runner.AddArgument("--mode=files-by-contents");
      AddCommon(runner, args);
      StatsOnFilesByContentModel stats = null;

      if (!string.IsNullOrWhiteSpace(args.Snapshot))
      {
        runner.AddArgument(args.Snapshot);
      }

      runner.Start(cancellationToken);
      await foreach (string item in runner.ReadOutputAsLinesAsync().WithCancellation(cancellationToken))
      {
        // Every line is parsed as a stats object; the last one is kept.
        stats = JsonSerializer.Deserialize(item, ResticCommon.SourceGenerationContext.Default.StatsOnFilesByContentModel);
      }
      await runner.WaitAsync(true, cancellationToken);
      if (stats == null)
      {
        throw new ResticException("Stats not received.");
      }
      return stats;
    }

    public async IAsyncEnumerable<CheckMessageModel> Check(
      ResticConfiguration config,
      ResticCheck args,
      [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
      ArgumentNullException.ThrowIfNull(config);
      using Runner runner = new(this, config);
      runner.AddArgument("check");
      AddCommon(runner, args);
      if (args.ReadDataSubset != null)
      {
        // Values of 100 or more are clamped to "100%"; smaller values are passed as a percentage,
        // formatted with the invariant culture.
        runner.AddArgument("--read-data-subset", args.ReadDataSubset >= 100 ? "100%" : FormattableString.Invariant($"{args.ReadDataSubset}%"));
      }

      runner.Start(cancellationToken);
      // Each standard output line is one JSON check message and is yielded as soon as it is
      // parsed.
      await foreach (string item in runner.ReadOutputAsLinesAsync().WithCancellation(cancellationToken))
      {
        yield return JsonSerializer.Deserialize(item, ResticCommon.SourceGenerationContext.Default.CheckMessageModel);
      }

      await runner.WaitAsync(true, cancellationToken);
    }

    public async IAsyncEnumerable<SnapshotModel> Snapshots(
      ResticConfiguration config,
      ResticSnapshots args,
      [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
      ArgumentNullException.ThrowIfNull(config);
      using Runner runner = new(this, config);
      runner.AddArgument("snapshots");
      AddCommon(runner, args);
      runner.Start(cancellationToken);
      // snapshots --json prints one JSON array, so it is streamed element by element instead of
      // line by line.
      await foreach (SnapshotModel model in runner.ReadOutputAsArrayAsync(ResticCommon.SourceGenerationContext.Default.SnapshotModel, cancellationToken))
      {
        yield return model;
      }
      await runner.WaitAsync(true, cancellationToken);
    }

    public async IAsyncEnumerable<FindFileModel> Find(
      ResticConfiguration config,
      ResticFind args,
      [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
      ArgumentNullException.ThrowIfNull(config);
      using Runner runner = new(this, config);
      runner.AddArgument("find");
      AddCommon(runner, args);
      // Each pattern becomes its own positional argument after the shared flags.
      foreach (string pattern in args.Pattern)
      {
        runner.AddArgument(pattern);
      }

      runner.Start(cancellationToken);
      // find --json prints one JSON array, which is streamed one FindFileModel at a time.
      await foreach (var model in runner.ReadOutputAsArrayAsync(ResticCommon.SourceGenerationContext.Default.FindFileModel, cancellationToken))
      {
        yield return model;
      }
      await runner.WaitAsync(true, cancellationToken);
    }

    /// <summary>
    /// Adds the flags shared by most commands, in this order: cache, lock, --json, then host, tag
    /// and snapshot filters. A filter is applied only when the command type has that filter and its
    /// array is non-empty, so null and empty arrays add nothing.
    /// </summary>
    private void AddCommon(Runner runner, ResticCommand command, bool asJson = true)
    {
      if (!UseCache) { runner.AddArgument("--no-cache"); }
      if (!UseLock)
      {
        runner.AddArgument("--no-lock");
      }
      else
      {
        runner.AddArgument("--retry-lock=30s");
      }
      if (asJson) { runner.AddArgument("--json"); }
      if (command is IResticHostsFilter hostsFilter && hostsFilter.Hosts?.Length > 0)
      {
        // Each host becomes its own --host pair, e.g. ["a","b"] gives --host a --host b.
        foreach (string host in hostsFilter.Hosts)
        {
          runner.AddArgument("--host", host);
        }
      }
      if (command is IResticTagsFilter tagsFilter && tagsFilter.Tags?.Length > 0)
      {
        // Tags go into a single --tag value joined by commas, e.g. ["x","y"] gives --tag x,y,
        // unlike hosts and snapshots, which get one flag each.
        runner.AddArgument("--tag", string.Join(",", tagsFilter.Tags));
      }
      if (command is IResticSnapshotsFilter snapshotsFilter && snapshotsFilter.Snapshots?.Length > 0)
      {
        foreach (string snapshot in snapshotsFilter.Snapshots)
        {
          runner.AddArgument("--snapshot", snapshot);
        }
      }
    }

    public async IAsyncEnumerable<DiffMessageModel> Diff(
      ResticConfiguration config,
      ResticDiff args,
      [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
      ArgumentNullException.ThrowIfNull(config);
      using Runner runner = new(this, config);
      runner.AddArgument("diff");
      AddCommon(runner, args);
      runner.AddArgument(args.Snapshot1);
      runner.AddArgument(args.Snapshot2);

      runner.Start(cancellationToken);
      await foreach (string item in runner.ReadOutputAsLinesAsync().WithCancellation(cancellationToken))
      {
        // Lines are told apart by a raw substring test on the message_type field instead of a full
        // parse, so only an exact "message_type":"statistics" spelling with no spaces is read as
        // the summary.
        bool summary = item.Contains("\"message_type\":\"statistics\"", StringComparison.OrdinalIgnoreCase);
        if (summary)
        {
          yield return JsonSerializer.Deserialize(item, ResticCommon.SourceGenerationContext.Default.DiffStatisticsModel);
        }
        else
        {
          yield return JsonSerializer.Deserialize(item, ResticCommon.SourceGenerationContext.Default.DiffChangeModel);
        }
      }

      await runner.WaitAsync(true, cancellationToken);
    }

    public async IAsyncEnumerable<string> Prune(
      ResticConfiguration config,
      ResticPrune args,
      [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
      ArgumentNullException.ThrowIfNull(config);
      using Runner runner = new(this, config);
      runner.AddArgument("prune");
      AddCommon(runner, args);
      // Both limits are always passed, written straight into one --flag=value argument, so their
      // text form must be one restic accepts.
      runner.AddArgument($"--max-unused={args.MaxUnused}");
      runner.AddArgument($"--max-repack-size={args.MaxRepackSize}");
      if (args.RepackCacheableOnly) { runner.AddArgument("--repack-cacheable-only"); }
      if (args.RepackSmall) { runner.AddArgument("--repack-small"); }
      if (args.RepackUncompressed) { runner.AddArgument("--repack-uncompressed"); }
      // Keep tags are written as a single --keep-tag=a,b argument.
      if (args.KeepTags != null && args.KeepTags.Length > 0) { runner.AddArgument($"--keep-tag={string.Join(",", args.KeepTags)}"); }

      runner.Start(cancellationToken);
      // Prune output is passed on as raw text lines and is not parsed.
      await foreach (string line in runner.ReadOutputAsLinesAsync().WithCancellation(cancellationToken))
      {
        yield return line;
      }
      await runner.WaitAsync(true, cancellationToken);
    }

    public async IAsyncEnumerable<BackupMessageModel> Backup(
      ResticConfiguration config,
      ResticBackup args,
      [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
      ArgumentNullException.ThrowIfNull(config);
      using Runner runner = new(this, config);
      runner.AddArgument("backup");
      AddCommon(runner, args);
      // Unlike AddCommon's joined --tag, each backup tag gets its own --tag pair.
      if (args.Tags != null)
      {
        foreach (string tag in args.Tags)
        {
          runner.AddArgument("--tag", tag);
        }
      }
      // The paths are read once into an array because they are used twice: for the stored file
      // name and as tar arguments.
      string[] paths = args.Paths.ToArray();
      // restic runs the command after "--" (here "tar -c" with the paths) and stores its standard
      // output as one file named by --stdin-filename.
      runner.AddArgument("--stdin-from-command");
      // The stored name joins all paths, e.g. ["data","db"] gives "data/db" on Linux; Path.Combine
      // drops everything before the last rooted path.
      runner.AddArgument("--stdin-filename", Path.Combine(paths));
      runner.AddArgument("--");
      runner.AddArgument("tar");
      runner.AddArgument("-c");
      foreach (string path in paths)
      {
        runner.AddArgument(path);
      }
      runner.Start(cancellationToken);
      await foreach (string line in runner.ReadOutputAsLinesAsync().WithCancellation(cancellationToken))
      {
        yield return JsonSerializer.Deserialize(line, ResticCommon.SourceGenerationContext.Default.BackupMessageModel);
      }
      await runner.WaitAsync(true, cancellationToken);
    }

    public async IAsyncEnumerable<RestoreMessageModel> Restore(
      ResticConfiguration config,
      ResticRestore args,
      [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
      ArgumentNullException.ThrowIfNull(config);
      using Runner runner = new(this, config);
      runner.AddArgument("restore");
      AddCommon(runner, args);
      if (args.Verify) { runner.AddArgument("--verify"); }
      if (args.Delete) { runner.AddArgument("--delete"); }
      // Each include pattern becomes its own --include pair.
      if (args.IncludePatterns.Length > 0) { Array.ForEach(args.IncludePatterns, p => runner.AddArgument("--include", p)); }
      if (!string.IsNullOrWhiteSpace(args.TargetToIncludePath)) { runner.AddArgument("--target", args.TargetToIncludePath); }
      // The snapshot is always passed last as the positional argument.
      runner.AddArgument(args.Snapshot);

      runner.Start(cancellationToken);
      await foreach (string line in runner.ReadOutputAsLinesAsync().WithCancellation(cancellationToken))
      {
        yield return JsonSerializer.Deserialize(line, ResticCommon.SourceGenerationContext.Default.RestoreMessageModel);
      }
      await runner.WaitAsync(true, cancellationToken);
    }

    /// <summary>
    /// Dump hands the raw standard output stream to the caller instead of parsing it, so binary tar
    /// or zip data passes through unchanged. Standard error lines can be watched live through
    /// errorReceived and are also kept for the error WaitAsync raises.
    /// </summary>
    public async Task Dump(ResticConfiguration config, ResticDump args, Func<Stream, CancellationToken, Task> streamCallback, Action<string> errorReceived = null, CancellationToken cancellationToken = default)
    {
      using Runner runner = new(this, config);
      runner.AddArgument("dump");
      AddCommon(runner, args);
      // Only Tar and Zip add an -a archive flag; any other format adds none.
      if (args.Format == ResticDumpFormat.Tar)
      {
        runner.AddArgument("-a");
        runner.AddArgument("tar");
      }
      else if (args.Format == ResticDumpFormat.Zip)
      {
        runner.AddArgument("-a");
        runner.AddArgument("zip");
      }
      runner.AddArgument(args.Snapshot);
      runner.AddArgument(args.File);

      if (errorReceived != null)
      {
        runner.ErrorDataReceived += (s, e) =>
        {
          // Blank lines and the final null that marks the end of the stream are filtered out
          // before the callback.
          if (!string.IsNullOrWhiteSpace(e.Data)) { errorReceived(e.Data); }
        };
      }

      runner.Start(cancellationToken);
      try
      {
        Stream output = runner.GetOutputStream();
        await streamCallback(output, cancellationToken);
      }
      catch
      {
        await runner.Kill(cancellationToken);
        throw;
      }
      // Runs only after the callback returns normally, so the exit code is checked once the caller
      // has consumed the stream.
      await runner.WaitAsync(true, cancellationToken);
    }

    public async IAsyncEnumerable<KeyModel> KeyList(
      ResticConfiguration config,
      ResticKeyList args,
      [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
      ArgumentNullException.ThrowIfNull(config);
      using Runner runner = new(this, config);
      runner.AddArgument("key");
      runner.AddArgument("list");
      AddCommon(runner, args);
      runner.Start(cancellationToken);
      // key list --json prints one JSON array, which is streamed one key at a time.
      await foreach (KeyModel key in runner.ReadOutputAsArrayAsync(ResticCommon.SourceGenerationContext.Default.KeyModel, cancellationToken))
      {
        yield return key;
      }
      await runner.WaitAsync(true, cancellationToken);
    }

    public async Task<string> KeyAdd(ResticConfiguration config, ResticKeyAdd args, CancellationToken cancellationToken = default)
    {
      ArgumentNullException.ThrowIfNull(config);
      using Runner runner = new(this, config);
      runner.AddArgument("key");
      runner.AddArgument("add");
      // The new password is written to a temp file and passed with --new-password-file, so it
      // never appears in the argument list.
      string pwFile = Path.GetTempFileName();
      File.WriteAllText(pwFile, args.NewPassword);
      string keyId = null;
      try
      {
        runner.AddArgument("--new-password-file", pwFile);
        AddCommon(runner, args);
        runner.Start(cancellationToken);
        await foreach (string line in runner.ReadOutputAsLinesAsync().WithCancellation(cancellationToken))
        {
          // 22 is the length of "saved new key with ID ", and the next 64 characters are taken as
          // the key id; a shorter line makes Substring throw.
          if (line != null && line.StartsWith("saved new key with ID ", StringComparison.OrdinalIgnoreCase))
          {
            keyId = line.Substring(22, 64);
          }
        }
        await runner.WaitAsync(true, cancellationToken);
      }
      finally
      {
        // The finally block overwrites the file with 100 random hex characters before deleting it,
        // so the password text is replaced even when restic fails or the call is cancelled.
        File.WriteAllText(pwFile, RandomNumberGenerator.GetHexString(100));
        File.Delete(pwFile);
      }

      // A run that exits successfully without printing the expected line still fails here.
      return keyId ?? throw new InvalidOperationException("Cannot get new key id.");
    }

    public async Task KeyRemove(ResticConfiguration config, ResticKeyRemove args, CancellationToken cancellationToken = default)
    {
      ArgumentNullException.ThrowIfNull(config);
      using Runner runner = new(this, config);
      runner.AddArgument("key");
      runner.AddArgument("remove");
      // The key id is positional and comes before the shared flags.
      runner.AddArgument(args.Id);
      AddCommon(runner, args);
      runner.Start(cancellationToken);
      await runner.WaitAsync(true, cancellationToken);
    }

    public async Task Unlock(ResticConfiguration config, ResticUnlock args, CancellationToken cancellationToken = default)
    {
      // Unlock skips AddCommon, so it runs without --json, --no-cache or the lock flags.
      ArgumentNullException.ThrowIfNull(config);
      using Runner runner = new(this, config);
      runner.AddArgument("unlock");
      if (args.RemoveAll) { runner.AddArgument("--remove-all"); }
      runner.Start(cancellationToken);
      await runner.WaitAsync(true, cancellationToken);
    }

    public async IAsyncEnumerable<CopyMessageModel> Copy(
      ResticConfiguration config,
      ResticCopy args,
      [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
      ArgumentNullException.ThrowIfNull(config);
      using Runner runner = new(this, config);
      runner.AddArgument("copy");
      AddCommon(runner, args);

      // Once a JSON summary line is seen, this stays true and every later line skips the JSON
      // branch and falls through to plain text handling.
      bool summary = false;
      runner.Start(cancellationToken);
      await foreach (string item in runner.ReadOutputAsLinesAsync().WithCancellation(cancellationToken))
      {
        if (string.IsNullOrWhiteSpace(item))
        {
          continue;
        }
        // JSON parsing happens only when JSON output was requested and the line looks like an
        // object; the first flag is not what AddCommon adds, since AddCommon always adds --json.
        if (!summary && args.OutputFormat == ResticOutputFormat.Json && item.StartsWith("{"))
        {
          summary = item.Contains("\"summary\"", StringComparison.OrdinalIgnoreCase);
          if (summary)
          {
            continue;
          }
          // Progress lines carry a "status" field and are dropped, so only the other JSON messages
          // are yielded.
          var status = item.Contains("\"status\"", StringComparison.OrdinalIgnoreCase);
          if (status)
          { //progress
            continue;
          }
          yield return JsonSerializer.Deserialize(item, ResticCommon.SourceGenerationContext.Default.CopyMessageModel);
          continue;
        }
        // Fatal lines are left out of the yielded messages; a failed run is still reported by
        // WaitAsync at the end.
        if (item.Contains("Fatal: unable to open repository at", StringComparison.OrdinalIgnoreCase) ||
          item.StartsWith("Fatal:", StringComparison.OrdinalIgnoreCase))
        {
          continue;
        }
        // Any other non-blank line, such as text output or lines after the summary, is passed on
        // as OutputText.
        yield return new CopyMessageModel
        {
          OutputText = item,
        };
      }

      await runner.WaitAsync(true, cancellationToken);
    }

    /// <summary>
    /// Tag builds its own argument list without AddCommon: --json is added directly, and path, host
    /// and tag filters come from the args object.
    /// </summary>
    public async Task<TagResultModel> Tag(ResticConfiguration config, ResticTag args, CancellationToken cancellationToken = default)
    {
      ArgumentNullException.ThrowIfNull(config);
      using Runner runner = new(this, config);
      runner.AddArgument("tag");
      runner.AddArgument("--json");
      if (!string.IsNullOrWhiteSpace(args.Path)) { runner.AddArgument("--path", args.Path); }
      if (!string.IsNullOrWhiteSpace(args.Host)) { runner.AddArgument("--host", args.Host); }
      if (args.Tags?.Length > 0) { runner.AddArgument("--tag", string.Join(",", args.Tags)); }
      if (args.Add?.Length > 0) { runner.AddArgument("--add", string.Join(",", args.Add)); }
      if (args.Remove?.Length > 0) { runner.AddArgument("--remove", string.Join(",", args.Remove)); }
      if (args.Set?.Length > 0) { runner.AddArgument("--set", string.Join(",", args.Set)); }
      if (args.Snapshots?.Length > 0)
      {
        // Snapshot ids go last as positional arguments; with none given, the filters alone choose
        // the snapshots.
        foreach (string id in args.Snapshots)
        {
          runner.AddArgument(id);
        }
      }

      runner.Start(cancellationToken);
      var messages = new List<TagChangedMessageModel>();
      await foreach (string item in runner.ReadOutputAsLinesAsync().WithCancellation(cancellationToken))
      {
        if (!string.IsNullOrWhiteSpace(item) && item.StartsWith("{"))
        {
          // Each JSON line is read as a TagMessageModel, and only lines whose runtime type is
          // TagChangedMessageModel are kept; other message kinds become null after the cast and
          // are dropped.
          var msg = JsonSerializer.Deserialize(item, ResticCommon.SourceGenerationContext.Default.TagMessageModel) as TagChangedMessageModel;
          if (msg != null)
          {
            messages.Add(msg);
          }
        }
      }
      await runner.WaitAsync(true, cancellationToken);
      return new TagResultModel() { ChangedSnapshots = messages };
    }

    private partial class Runner : IDisposable
    {
      /// <summary>
      /// Built lazily in Start from _info, so it stays null until then and methods that need it
      /// throw "Process not prepared.".
      /// </summary>
      private Process _proc;
      /// <summary>
      /// Set before Process.Start is called, so a second Start call throws even if the first one
      /// failed.
      /// </summary>
      private bool _started;
      /// <summary>
      /// Links the caller's cancellation token to OnCancel for this process; Dispose removes it.
      /// </summary>
      private CancellationTokenRegistration? _cancelRegistration;
      private readonly ResticProc _parent;
      /// <summary>
      /// Collects arguments and environment before Start; changes made after Start do not reach the
      /// process already running.
      /// </summary>
      public ProcessStartInfo _info = new(GetResticBinPath());
      /// <summary>
      /// Captured standard error text, filled on the event thread and read in ExtractErrors, so
      /// every access goes through _lockErrors.
      /// </summary>
      private StringBuilder _errors = new();
      private object _lockErrors = new();
      public event EventHandler<DataReceivedEventArgs> ErrorDataReceived;

      /// <summary>
      /// keepOpen controls whether standard output is redirected; the read methods and
      /// GetOutputStream throw when it is false.
      /// </summary>
      public Runner(ResticProc parent, ResticConfiguration config, bool keepOpen = true)
      {
        // Repository and password come first so that entries in config.Environment with the same
        // names override them.
        _info.Environment["RESTIC_REPOSITORY"] = config.Repository;
        _info.Environment["RESTIC_PASSWORD"] = config.Password;
        if (config.Environment != null)
        {
          foreach (KeyValuePair<string, string> item in config.Environment)
          {
            _info.Environment[item.Key] = item.Value;
          }
        }
        _info.UseShellExecute = false;
        _info.RedirectStandardOutput = keepOpen;
        _info.RedirectStandardError = true;
        // stdin is redirected, so restic never reads the caller's console.
        _info.RedirectStandardInput = true;
        _parent = parent;
      }

      /// <summary>
      /// Returns a relative path, so the restic binary must sit under tools relative to the
      /// directory the path is resolved against.
      /// </summary>
      private static string GetResticBinPath()
      {
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) { return @"tools\win-x64\restic.exe"; }
        return "./tools/linux-x64/restic";
      }

      [DllImport("libc")]
      private static extern int kill(int pid, int sig);

      private void OnCancel()
      {
        if (_proc != null)
        {
          try
          {
            // SIGINT asks restic to stop instead of killing it, so that it removes its lock; Windows
            // has no signal to send, so there it is killed. Errors are swallowed because the process
            // may already have exited.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) { _proc.Kill(); } else { kill(_proc.Id, 2); }
          }
          catch { }
        }
      }

      /// <summary>
      /// Returns the captured standard error and empties the buffer, so a second call returns null
      /// unless new errors arrived. When restic wrote a single JSON object such as
      /// {"message_type":"exit_error","message":"repo not found"}, only "repo not found" is
      /// returned; any other text is returned as is.
      /// </summary>
      public string ExtractErrors()
      {
        lock (_lockErrors)
        {
          if (_errors.Length > 0)
          {
            string error = _errors.ToString();
            _errors.Clear();
            if (error?.Length > 1 && error.StartsWith("{") && error.EndsWith("}"))
            {
              //requested --json
              var reader = new Utf8JsonReader(Encoding.UTF8.GetBytes(error));
              if (JsonDocument.TryParseValue(ref reader, out JsonDocument doc))
              {
                if (doc.RootElement.TryGetProperty("message_type", out JsonElement messageType) && messageType.GetString() == "exit_error")
                {
                  if (doc.RootElement.TryGetProperty("message", out JsonElement messageElement))
                  {
                    string cleanError = messageElement.GetString();
                    if (cleanError != null)
                    {
                      return cleanError;
                    }
                  }
                }
              }
            }

            return error;
          }
        }
        return null;
      }

      /// <summary>
      /// Lines are joined with newlines. New lines are refused once 20 * 1024 = 20480 characters
      /// are held; the check runs before appending, so the last accepted line can push the total
      /// past that.
      /// </summary>
      private void AddError(string error)
      {
        if (string.IsNullOrWhiteSpace(error)) { return; }
        lock (_lockErrors)
        {
          if (_errors.Length >= 20 * 1024) { return; }
          if (_errors.Length > 0) { _errors.AppendLine(); }
          _errors.Append(error);
        }
      }

      /// <summary>
      /// Removes the cancellation link first so OnCancel cannot run against a disposed process; the
      /// process itself is not killed here.
      /// </summary>
      public void Dispose()
      {
        _cancelRegistration?.Dispose();
        _proc?.Dispose();
      }

      /// <summary>
      /// Returns the raw byte stream of standard output, bypassing the text reader, for binary
      /// output such as Dump archives.
      /// </summary>
      public Stream GetOutputStream()
      {
        if (_proc == null) { throw new InvalidOperationException("Process not prepared."); }
        if (!_started) { throw new InvalidOperationException("Process not started."); }
        if (!_proc.StartInfo.RedirectStandardOutput) { throw new InvalidOperationException("RedirectStandardOutput is false."); }
        return _proc.StandardOutput.BaseStream;
      }

      /// <summary>
      /// Stderr events are hooked and cancellation is registered before the process starts, so no
      /// error line or cancel request is missed between start and setup.
      /// </summary>
      public void Start(CancellationToken cancellationToken = default)
      {
        if (_started) { throw new InvalidOperationException("Already started."); }
        if (_proc != null) { return; }
        _proc = new Process() { StartInfo = _info };
        _proc.ErrorDataReceived += proc_ErrorDataReceived;
        // With a token that can never be cancelled, no registration is made and OnCancel never
        // runs.
        if (cancellationToken.CanBeCanceled) { _cancelRegistration = cancellationToken.Register(OnCancel); }
        _parent.OnProcessCreated(_proc);
        _started = true;
        _proc.Start();
        ChildProcessTracker.AddProcess(_proc);
        _parent.OnProcessStarted(_proc);
        // Starts the asynchronous line reads that raise proc_ErrorDataReceived for each standard
        // error line.
        if (_proc.StartInfo.RedirectStandardError) { _proc.BeginErrorReadLine(); }
      }

      public IAsyncEnumerable<string> ReadOutputAsLinesAsync()
      {
        if (_proc == null) { throw new InvalidOperationException("Process not prepared."); }
        if (!_started) { throw new InvalidOperationException("Process not started."); }
        if (!_proc.StartInfo.RedirectStandardOutput) { throw new InvalidOperationException("RedirectStandardOutput is false."); }
        // Each item of the returned sequence is one standard output line.
        return new AsyncStreamReader(_proc.StandardOutput);
      }

      public async IAsyncEnumerable<T> ReadOutputAsArrayAsync<T>(JsonTypeInfo<T> typeInfo, [EnumeratorCancellation] CancellationToken cancellationToken = default)
      {
        if (_proc == null) { throw new InvalidOperationException("Process not prepared."); }
        if (!_started) { throw new InvalidOperationException("Process not started."); }
        if (!_proc.StartInfo.RedirectStandardOutput) { throw new InvalidOperationException("RedirectStandardOutput is false."); }
        // Reads a top-level JSON array from standard output and yields each element as soon as it
        // is parsed, without waiting for the whole array.
        await using var items = JsonSerializer.DeserializeAsyncEnumerable(_proc.StandardOutput.BaseStream, typeInfo, cancellationToken).GetAsyncEnumerator(cancellationToken);
        while (true)
        {
          try
          {
            if (!await items.MoveNextAsync()) { yield break; }
          }
          catch (JsonException)
          {
            // restic prints no JSON when it fails: its exit code and error tell why.
            await WaitAsync(true, cancellationToken);
            throw;
          }
          yield return items.Current;
        }
      }

      /// <summary>
      /// Waits for the process to end and, when asked, passes the exit code and the captured error
      /// text (or "Unknown error" when nothing was captured) to ResticException.ThrowIfFatalError;
      /// the exit code is returned when nothing is thrown.
      /// </summary>
      public async Task<int> WaitAsync(bool throwOnExitCode = true, CancellationToken cancellationToken = default)
      {
        if (_proc == null) { throw new InvalidOperationException("Process not started."); }
        await _proc.WaitForExitAsync(cancellationToken);
        if (throwOnExitCode) { ResticException.ThrowIfFatalError(_proc.ExitCode, ExtractErrors() ?? "Unknown error"); }
        return _proc.ExitCode;
      }

      private void proc_ErrorDataReceived(object sender, DataReceivedEventArgs e)
      {
        // Subscribers get every event, including blank lines and the final null, before the filter
        // below applies.
        ErrorDataReceived?.Invoke(this, e);
        if (string.IsNullOrWhiteSpace(e.Data)) { return; }
        AddError(e.Data);
      }

      /// <summary>
      /// Does nothing if the process was never started or has already exited; otherwise kills it
      /// and waits until it is gone.
      /// </summary>
      public async Task Kill(CancellationToken cancellationToken)
      {
        if (_proc == null || _proc.HasExited) { return; }
        _proc.Kill();
        await _proc.WaitForExitAsync(cancellationToken);
      }

      /// <summary>
      /// Adds the flag and then its value as separate ArgumentList entries, so no shell quoting is
      /// needed. A null, blank or blank-converting value adds nothing, e.g. AddArgument("--target",
      /// "") adds only "--target". Non-strings are converted with the invariant culture, e.g. 1.5
      /// gives "1.5".
      /// </summary>
      internal void AddArgument(string item, object value = null)
      {
        _info.ArgumentList.Add(item);
        if (value != null)
        {
          if (value is string strVal && !string.IsNullOrWhiteSpace(strVal))
          {
            _info.ArgumentList.Add(strVal);
          }
          else
          {
            string convertedVal = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
            if (convertedVal != null && !string.IsNullOrWhiteSpace(convertedVal))
            {
              _info.ArgumentList.Add(convertedVal);
            }
          }
        }
      }

      /// <summary>
      /// Later calls with the same name overwrite earlier values, including those set in the Runner
      /// constructor.
      /// </summary>
      internal void AddEnvironmentVariable(string item, string value)
      {
        _info.Environment[item] = value;
      }

      private partial class AsyncStreamReader : IAsyncEnumerable<string>, IAsyncEnumerator<string>
      {
        private StreamReader _reader;
        private string _currentLine;
        private CancellationToken _cancellationToken;

        public AsyncStreamReader(StreamReader reader)
        {
          // Wraps the process's standard output reader as an async sequence of lines.
          _reader = reader;
        }

        // Implementation for IAsyncDisposable
        public ValueTask DisposeAsync()
        {
          // Nothing is released here; the reader is left open.
          return ValueTask.CompletedTask;
        }

        // Implementation for IAsyncEnumerator<string>
        public string Current
        {
          get
          {
            // Throws until a line has been read, so Current cannot be used before the first
            // successful move.
            return _currentLine ?? throw new InvalidOperationException("No current line");
          }
        }
      }
    }
  }
}
