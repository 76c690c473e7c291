using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using std;

namespace BrareRio.Analysis
{
/// <summary>
/// A helper class for starting BrareRio core programs such as SSD.exe
/// and posting messages to their windows.
/// </summary>
/// <example>
///     Start a process to analyze a project file:
///   <code>
///     // add the BrareRio FEA search paths
///     List&lt;string&gt; paths = new List&lt;string&gt;();
///     paths.Add("C:\\BrareRio\\2018\\AppData\\NEXIS32");
///     paths.Add("C:\\BrareRio\\2018\\AppData\\OBJD");
///     BrareRio.Analysis.ProcessHelper pHelper = new BrareRio.Analysis.ProcessHelper(paths);
///     if(pHelper.startSSD("example.cdb") == null)
///         return false;
///   </code>
/// </example>
public class ProcessHelper
{
	/// <summary>
	/// Message ids for postMessage; the values go to the target window unchanged.
	/// </summary>
	public enum Messages : uint
	{
		kELBENOR_MESSAGE_REINIT_FOOTING                     = 11028
	};
	public enum MessgeParams : ulong
	{
		kELBENOR_MESSAGE_REINIT_FOOTING_GENERATE_REINFORCEMENT = 1
	};


    /// <summary>
    /// Adds to the list created by the field initializer, so the list holds exactly this one path.
    /// </summary>
    public ProcessHelper(string executablePath)
    {
        m_corePaths.Add(executablePath);
    }

    /// <summary>
    /// Creates a ProcessHelper instance with a list of FEA search paths.
    /// </summary>
    /// <param name="executablePath">
    /// Enumeration of paths from the FEA search paths
    /// </param>
    public ProcessHelper(IEnumerable<string> executablePath)
    {
        // Copies the sequence, and its order sets the search priority in findCoreExe. A null
        // sequence throws ArgumentNullException from the List constructor.
        m_corePaths = new List<string>(executablePath);
    }

    /// <summary>
	/// Generic create process method.
    /// The working directory is set to the assemblies file path.  
	/// </summary>
	/// <param name="exeName">
	/// Name of the executable
	/// </param>
	/// <param name="filePath">
	/// Path to the project or file that should be analyzed
	/// </param>
	/// <param name="arguments">
	/// Additional arguments that should be appended to the command line
    /// The arguments string always starts with a space
	/// </param>
	/// <returns>
	/// Reference to the process instance
	/// </returns>
	public Process createProcess(string exeName, string filePath, string arguments)
	{
		if( string.IsNullOrEmpty(exeName) )
            throw new ArgumentException();

		// we need to find the path of the core exe file
		string strCoreExe = findCoreExe(exeName);
		// findCoreExe returns "" when no search path holds the exe, and File.Exists("") is false,
		// so the result is null.
		if (!System.IO.File.Exists(strCoreExe))
			return null;
		// Arguments are set only when filePath has non-whitespace text. Extra arguments follow the
		// quoted path directly, so they must start with a space, e.g. "x.cdb" -a.
		ProcessStartInfo procInfo = new ProcessStartInfo();
		string assemblyLocation = Assembly.GetCallingAssembly().Location;
		procInfo.WorkingDirectory = System.IO.Path.GetDirectoryName(assemblyLocation);  // ensure the assembly path is set as the working directory
		// The path is quoted so that one containing spaces stays a single command-line token.
		procInfo.FileName = maskText(strCoreExe); // the core exe that should be started

		// check if some additional files where passed to include
		if( !string.IsNullOrWhiteSpace(filePath) )
			procInfo.Arguments = maskText(filePath) + arguments;

		// The process is returned unstarted; the caller starts it.
		Process proc = new Process();
		proc.StartInfo = procInfo;
		return proc;
	}

	/// <summary>
	/// Generic create process method.
    /// The working directory is set to the assemblies file path.  
	/// </summary>
	/// <param name="exeName">
	/// Name of the executable
	/// </param>
	/// <param name="filePath">
	/// Path to the project or file that should be analyzed
	/// </param>
	/// <returns>
	/// Reference to the process instance
	/// </returns>
	public Process createProcess(string exeName, string filePath)
	{
	return createProcess(exeName, filePath, string.Empty);
	}

	/// <summary>
	/// Generic create process method.
    /// The working directory is set to the assemblies file path.  
	/// </summary>
	/// <param name="exeName">
	/// Name of the executable
	/// </param>
	/// <returns>
	/// Reference to the process instance
	/// </returns>
	public Process createProcess(string exeName)
	{
	// With no file path, the process gets no arguments unless the caller sets them.
	return createProcess(exeName, null, string.Empty);
	}


    /// <summary>
    /// Start a new oject system calculation (SSD.exe) process. 
    /// The working directory is set to the assemblies file path.
    /// </summary>
    /// <param name="projectPath">
    /// path to the project or model that should be analyzed.
    /// </param>
    /// <param name="otherArguments">
	/// append othe system arguments to execute the SSD
    /// </param>
	/// <exception cref="ArgumentException"> 
	/// will be thrown if <paramref name="projectPath">projectPath</paramref> is null or empty.
	/// </exception>
	public Process startSSD(string projectPath, string otherArguments)
	{
		if( string.IsNullOrEmpty(projectPath) )
			throw new ArgumentException();

		// check which kind of file was specified
		string strInputFile = System.IO.Path.ChangeExtension(projectPath, ".brarerio");
		bool isBrarerio = System.IO.File.Exists(strInputFile);
		if( !isBrarerio )
		{
			// try cdb file
			strInputFile = System.IO.Path.ChangeExtension(projectPath, ".cdb");
		}

		// masked text
		string strArguments;
		string strExeName = "ssd.exe";

		// Passing null leaves Arguments unset here; they are filled in below once the file kind is
		// known.
		Process proc = createProcess(strExeName , null);
		if (proc == null)
			return null;

		if( !isBrarerio )
		{
			// a cdb database
			strArguments = " -convert:" + maskText(strInputFile) + otherArguments;
		}
		else
		{
            strArguments = maskText(strInputFile) + otherArguments;
		}

		proc.StartInfo.Arguments = strArguments;
		// Start throws if the launch fails; only a missing exe returns null.
		proc.Start();
		return proc;
	}

	/// <summary>
    /// Start a new oject system calculation (SSD.exe) process. 
    /// The working directory is set to the assemblies file path.  
	/// </summary>
    /// <param name="projectPath">
    /// path to the project or model that should be analyzed.
    /// This can either point to a *.BrareRio or a *CDB project file.
    /// </param>
	/// <exception cref="ArgumentException"> 
	/// will be thrown if <paramref name="projectPath">projectPath</paramref> is null or empty.
	/// </exception>
	public Process startSSD(string projectPath)
	{
		return startSSD(projectPath, string.Empty);
	}


	/// <summary>
	/// Post a message to the main window of the given process.
    /// See <see cref="BrareRio.Analysis.ProcessHelper.Messages">Messages</see> for notifications that are supported
    /// by SSD and REF.
	/// </summary>
	/// <param name="msg">
	/// The message to be sent.
	/// </param>
	/// <param name="wparam">
	/// Additional message parameter based on the message id.
	/// </param>
	/// <param name="lparam">
	/// Additional message parameter based on the message id.
	/// </param>
	/// <exception cref="ArgumentNullException"> 
	/// will be thrown if <paramref name="p">p</paramref> is null.
	/// </exception>
	/// <seealso cref="BrareRio.Analysis.ProcessHelper.Messages">
	/// </seealso> 
    public static unsafe bool postMessage(Process p, uint msg, ulong wparam, int lparam)
    {
        if (p == null)
            throw new ArgumentNullException();

        bool fSuccess;

		// MainWindowHandle is IntPtr.Zero when the process has no main window. The call counts as
		// a success only when the native result equals 1.
		fSuccess = NativeMethods.PostMessageW((WindowHandle*)p.MainWindowHandle.ToPointer(), msg, wparam, lparam) == 1;

        return fSuccess;
    }

	private string findCoreExe(string strExe)
	{
		// The first search path that contains the exe wins.
		foreach (string path in m_corePaths)
		{
			string strPath = System.IO.Path.Combine(path, strExe);
			if (System.IO.File.Exists(strPath))
				return strPath;
		}
		return "";
	}

	/// <summary>
	/// Wraps the text in double quotes and leaves its content unescaped.
	/// </summary>
	private static string maskText( string str) 
	{
		string str_ = "\"";
		return str_ + str + str_;
	}


	private Autodesk.Revit.DB.Document m_doc;
    private List<string> m_corePaths = new List<string>();
};
}
