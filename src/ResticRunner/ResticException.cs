/*
 * Turns a restic exit code into either a normal return or a thrown exception, picking a dedicated
 * subclass for the codes that have one and a general ResticException holding the code for the
 * rest. A null message gets a default text for each case.
 */
using System;

namespace ResticRunner
{
    public class ResticException: Exception
    {
        public ResticException(int exitCode, string message) : base(message)
        {
            ExitCode = exitCode;
        }

        public ResticException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public ResticException()
        {
        }

        public ResticException(string message) : base(message)
        {
        }

        /// <summary>
        /// Set only by the constructor that takes an exit code; every other constructor leaves it
        /// null.
        /// </summary>
        public int? ExitCode { get; }

        public static void ThrowIfFatalError(int exitCode, string message)
        {
            if (exitCode == 0)
            {
                // nothing went wrong.
                return;
            }

            if (exitCode == 3)
            {
                // "command was successful,
                // but the snapshot did not completely save due to an unreadable source file."
                return;
            }
            if (exitCode == 10)
            {
                throw new ResticRepositoryDoesNotExistException(message ?? "Repository does not exist.");
            }

            if (exitCode == 11)
            {
                throw new ResticLockFailedException(message ?? "Lock failed.");
            }

            if (exitCode == 12)
            {
                throw new ResticWrongPasswordException(message ?? "Encryption password not valid.");
            }
            
            if(exitCode == 130)
            {
                throw new ResticInterruptedException(message ?? "Interrupted.");
            }

            // Any other nonzero code, such as 1, lands here with ExitCode 1 and, when message is
            // null, the text "Restic exited with exit code 1."
            throw new ResticException(exitCode, message ?? $"Restic exited with exit code {exitCode}.");
        }
    }

    /// <summary>
    /// The subclasses pass only the message, so their ExitCode stays null and callers tell them
    /// apart by type.
    /// </summary>
    public class ResticRepositoryDoesNotExistException(string message) : ResticException(message);

    public class ResticLockFailedException(string message) : ResticException(message);

    public class ResticWrongPasswordException(string message) : ResticException(message);

    public class ResticInterruptedException(string message) : ResticException(message);
}
