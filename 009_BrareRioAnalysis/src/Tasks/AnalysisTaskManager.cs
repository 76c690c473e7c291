using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;

namespace BrareRio.Analysis
{
    /// <summary>
    /// A state change of an analysis task, with the client (a design item handle) it runs for.
    /// </summary>
    public class AnalysisTaskStateChangedArgs : EventArgs
    {
        public AnalysisTaskStateChangedArgs(AnalysisTask task)
        {
            Task = task;
        }

        public AnalysisTask Task { get; }
        public string Client => Task.Client;
        public AnalysisTaskState TaskState => Task.State;
    }

    /// <summary>
    /// One queued run of an analysis program.
    /// </summary>
    public class AnalysisTask
    {
        public string Program { get; set; }
        public string WorkingDirectory { get; set; }
        public string Options { get; set; }
        public string Title { get; set; }
        public string Client { get; set; }
        public string License { get; set; }
        public bool RestartPreprocessor { get; set; }
        public Func<bool> Preprocessor { get; set; }
        public AnalysisTaskState State { get; set; } = AnalysisTaskState.ANALYSIS_TASK_INACTIVE;
        public int ExitCode { get; set; }
    }

    /// <summary>
    /// Schedules the analysis runs: tasks are queued by AddTask, started by StartWaitingTasks (each
    /// program is run in its working directory), and every state change is reported through
    /// OnAnyTaskStateChanged. DisplayTasks shows the task monitor.
    /// </summary>
    public class AnalysisTaskManager
    {
        private static AnalysisTaskManager s_instance;
        public static AnalysisTaskManager Instance => s_instance ?? (s_instance = new AnalysisTaskManager());

        private AnalysisTaskManager() { }

        public ObservableCollection<AnalysisTask> Tasks { get; } = new ObservableCollection<AnalysisTask>();

        public event EventHandler<AnalysisTaskStateChangedArgs> OnAnyTaskStateChanged;

        /// <summary>
        /// Queues a task whose input the preprocessor writes anew before a restart.
        /// </summary>
        public bool AddTask(string program, string workingDirectory, string options, string title, string client, string license, Func<bool> restartPreprocessor)
        {
            if (!AddTask(program, workingDirectory, options, title, client, license, restartPreprocessor != null))
                return false;
            lock (Tasks)
                Tasks[Tasks.Count - 1].Preprocessor = restartPreprocessor;
            return true;
        }

        public bool AddTask(string program, string workingDirectory, string options, string title, string client, string license, bool restartPreprocessor = false)
        {
            if (string.IsNullOrWhiteSpace(program))
                return false;

            var task = new AnalysisTask
            {
                Program = program,
                WorkingDirectory = workingDirectory,
                Options = options,
                Title = title,
                Client = client,
                License = license,
                RestartPreprocessor = restartPreprocessor,
            };
            lock (Tasks)
                Tasks.Add(task);
            setState(task, AnalysisTaskState.ANALYSIS_TASK_INACTIVE);
            return true;
        }

        /// <summary>
        /// Starts every task still waiting; a task whose program cannot be started is marked
        /// ANALYSIS_TASK_START_FAILED.
        /// </summary>
        public void StartWaitingTasks()
        {
            List<AnalysisTask> waiting;
            lock (Tasks)
                waiting = Tasks.Where(t => t.State == AnalysisTaskState.ANALYSIS_TASK_INACTIVE).ToList();

            foreach (var task in waiting)
            {
                Process process;
                try
                {
                    var psi = new ProcessStartInfo(task.Program, task.Options ?? string.Empty)
                    {
                        WorkingDirectory = task.WorkingDirectory ?? string.Empty,
                        UseShellExecute = false,
                    };
                    process = new Process { StartInfo = psi, EnableRaisingEvents = true };
                    process.Exited += (s, e) => onExited(task, process);
                    setState(task, AnalysisTaskState.ANALYSIS_TASK_WORKING);
                    process.Start();
                }
                catch (Exception ex)
                {
                    Application.Instance.logError("AnalysisTaskManager: failed to start " + task.Program, ex);
                    setState(task, AnalysisTaskState.ANALYSIS_TASK_START_FAILED);
                }
            }
        }

        /// <summary>
        /// Waits until no started task is still working.
        /// </summary>
        public void WaitForTasks()
        {
            while (true)
            {
                lock (Tasks)
                    if (!Tasks.Any(t => t.State == AnalysisTaskState.ANALYSIS_TASK_WORKING))
                        return;
                System.Threading.Thread.Sleep(50);
            }
        }

        /// <summary>
        /// Removes the tasks of the client that are not running.
        /// </summary>
        public void RemoveTasks(string client)
        {
            lock (Tasks)
                foreach (var task in Tasks.Where(t => t.Client == client && t.State != AnalysisTaskState.ANALYSIS_TASK_WORKING).ToList())
                    Tasks.Remove(task);
        }

        public void DisplayTasks()
        {
            var dlg = new AnalysisTasksDlg(Tasks);
            Threading.RevitProcess.instance().setMainWindowAsOwner(dlg);
            dlg.Show();
        }

        /// <summary>
        /// Exit code 0 is a clean run, 1 a run with warnings, anything else a run with errors.
        /// </summary>
        private void onExited(AnalysisTask task, Process process)
        {
            task.ExitCode = process.ExitCode;
            setState(task, task.ExitCode == 0 ? AnalysisTaskState.ANALYSIS_TASK_FINISHED
                : task.ExitCode == 1 ? AnalysisTaskState.ANALYSIS_TASK_FINISHED_WITH_WARNINGS
                : AnalysisTaskState.ANALYSIS_TASK_FINISHED_WITH_ERRORS);
        }

        private void setState(AnalysisTask task, AnalysisTaskState state)
        {
            task.State = state;
            OnAnyTaskStateChanged?.Invoke(this, new AnalysisTaskStateChangedArgs(task));
        }
    }
}
