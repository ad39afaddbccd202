/*
 * Declares the library's exception types. Each constructor sets HResult to a fixed code, which COM
 * callers see as the failure code. The three unrecognized-platform and unrecognized-application
 * exceptions share one code, and ConfigFileError and FileFormatError share another.
 * ConfigFileError, FileIOError and FileFormatError build their messages from a fixed sentence plus
 * the caller's details.
 */
using System; using System.Collections.Generic; using System.Text;

namespace ZalteVan.COMMIFNet.TestLibrary {

	//------------------------------------------------------

	public class UnrecognizedDSPPlatformException : Exception {
		internal UnrecognizedDSPPlatformException()
			: base("An unrecognized DSP platform was detected.") {
			HResult = unchecked((int)0x800405F1);
        }
	}

	//------------------------------------------------------

	public class UnrecognizedApplicationException : Exception {
		internal UnrecognizedApplicationException()
			: base("The firmware application on the connected device is not supported.") {
			HResult = unchecked((int)0x800405F1);
		}
	}

	//------------------------------------------------------

	public class UnrecognizedApplicationVersionException : Exception {
		internal UnrecognizedApplicationVersionException()
			: base("The firmware application on the connected device is supported; however, the specific version of the application is not.  A software update may be required.") {
			HResult = unchecked((int)0x800405F1);
        }
	}

	//------------------------------------------------------

	public class ConfigFileError : Exception {
		private const string CONFIG_FILE_ERROR_MESSAGE = "An error occurred loading the configuration files.";

		public ConfigFileError()
			: base() {
			HResult = unchecked((int)0x800405EE);
		}

		public ConfigFileError(Exception innerex)
			: base(CONFIG_FILE_ERROR_MESSAGE, innerex) {
			HResult = unchecked((int)0x800405EE);
		}

		/// <summary>
		/// The message is the fixed sentence, two spaces, then the caller's text, for example "An
		/// error occurred loading the configuration files.  Invalid bus ...".
		/// </summary>
		public ConfigFileError(string message)
			: base(CONFIG_FILE_ERROR_MESSAGE + "  " + message) {
			HResult = unchecked((int)0x800405EE);
		}

		public ConfigFileError(string message, Exception innerex)
			: base(CONFIG_FILE_ERROR_MESSAGE + "  " + message, innerex) {
			HResult = unchecked((int)0x800405EE);
		}

		public ConfigFileError(string file, string line, string message)
			: base(CONFIG_FILE_ERROR_MESSAGE + "  " + "Invalid file format.  File " + file + ", line " + line + ".  " + message) {
			HResult = unchecked((int)0x800405EE);
		}

		public ConfigFileError(string file, string message)
			: base(CONFIG_FILE_ERROR_MESSAGE + "  " + "Invalid file format.  File " + file + ".  " + message) {
			HResult = unchecked((int)0x800405EE);
		}
	}

	//------------------------------------------------------

	public class IncompatibilityException : Exception {
		/// <summary>
		/// The caller's message is used unchanged, with no fixed prefix.
		/// </summary>
		public IncompatibilityException(string message) 
			: base(message) {
			HResult = unchecked((int)0x800405F2);
		}

	}
	//------------------------------------------------------

	public class FileIOError : Exception {
		private const string FILE_IO_ERROR_MESSAGE = "An error occurred saving or loading the file.";

		internal FileIOError()
			: base() {
			HResult = unchecked((int)0x800405F3);
		}

		/// <summary>
		/// The file name comes first, followed by the fixed sentence, with the inner exception kept
		/// for its details.
		/// </summary>
		internal FileIOError(string filename, Exception innerex)
			: base(filename + ": " + FILE_IO_ERROR_MESSAGE, innerex) {
			HResult = unchecked((int)0x800405F3);
		}

		internal FileIOError(string filename, string message)
			: base(filename + ": " + FILE_IO_ERROR_MESSAGE + "  " + message) {
			HResult = unchecked((int)0x800405F3);
		}
	}

	//------------------------------------------------------

	public class FileFormatError : Exception {
		private const string FILE_FORMAT_ERROR_MESSAGE = "An error occurred interpreting the file.";

		internal FileFormatError(string filename, Exception innerex)
			: base(filename + ": " + FILE_FORMAT_ERROR_MESSAGE, innerex) {
			HResult = unchecked((int)0x800405EE);
		}

		internal FileFormatError(string filename, string message)
			: base(filename + ": " + FILE_FORMAT_ERROR_MESSAGE + "  " + message) {
			HResult = unchecked((int)0x800405EE);
		}



	}

	//------------------------------------------------------
}
