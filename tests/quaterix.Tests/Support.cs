// Test support: the web-service stand-in, a watcher that answers the windows the program opens,
// and reflection on the program's private members.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using quaterix;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace System.Runtime.CompilerServices
{
    /// <summary>The compiler's own marker, which net48 lacks: it runs the method as the test assembly loads.</summary>
    sealed class ModuleInitializerAttribute : Attribute { }
}

/// <summary>
/// The tests stand in for Program.Main wherever they make the program's windows and services
/// themselves: prepare its data folder as Main does first, before any test class runs.
/// </summary>
static class Folders
{
    [ModuleInitializer]
    internal static void Prepare() => Directory.CreateDirectory(Path.GetDirectoryName(Program.logFilePath));
}

static class Stub
{
    static Process _process;

    static Stub()
    {
        AppDomain.CurrentDomain.DomainUnload += (sender, e) => Stop();
    }

    public static string Root
    {
        get
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "stubs")))
            {
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            }
            return dir;
        }
    }

    public static int Port => new Uri(AppConfig.BaseUrl).Port;

    public static void Start(int quota = 20)
    {
        Stop();
        _process = Process.Start(new ProcessStartInfo("python3", $"\"{Root}/stubs/webservice.py\" --port {Port} --quota {quota}") { UseShellExecute = false, RedirectStandardError = true });
        _process.ErrorDataReceived += (sender, e) => { }; // its request log
        _process.BeginErrorReadLine();
        for (int i = 0; i < 100 && !_process.HasExited; i++)
        {
            try
            {
                using (new TcpClient("127.0.0.1", Port)) return;
            }
            catch (SocketException)
            {
                Thread.Sleep(100);
            }
        }
        throw new TimeoutException("web-service stand-in did not start");
    }

    public static void Stop()
    {
        if (_process == null) return;
        if (!_process.HasExited) _process.Kill();
        _process.WaitForExit();
        _process = null;
    }
}

/// <summary>
/// Watches Application.OpenForms from a background thread: each message box is recorded as
/// "caption|text" and closed; other forms are handed out by WaitFor.
/// </summary>
sealed class Windows : IDisposable
{
    static readonly Type MessageBoxForm = typeof(MessageBox).GetNestedType("MessageBoxForm", BindingFlags.NonPublic);
    readonly BlockingCollection<string> _messages = new BlockingCollection<string>();
    readonly HashSet<Form> _seen = new HashSet<Form>();
    readonly Thread _thread;
    volatile bool _stop;

    public Windows()
    {
        foreach (Form form in Application.OpenForms.Cast<Form>().ToArray()) _seen.Add(form);
        _thread = new Thread(Watch) { IsBackground = true };
        _thread.Start();
    }

    void Watch()
    {
        while (!_stop)
        {
            Form[] forms;
            lock (_seen)
            {
                try { forms = Application.OpenForms.Cast<Form>().ToArray(); }
                catch (InvalidOperationException) { continue; }
                foreach (Form form in forms.Where(f => f.GetType() == MessageBoxForm && f.Visible && _seen.Add(f)))
                {
                    string message = form.Text + "|" + MessageBoxForm.GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
                    form.Invoke(new Action(form.Close));
                    // the dialog it blocked takes clicks again only once the box is gone
                    for (int i = 0; i < 100 && Application.OpenForms.Cast<Form>().Contains(form); i++) Thread.Sleep(20);
                    _messages.Add(message);
                }
            }
            Thread.Sleep(50);
        }
    }

    public string NextMessage(int seconds = 20)
    {
        Assert.True(_messages.TryTake(out string message, seconds * 1000), "no message box appeared");
        return message;
    }

    public T WaitFor<T>(int seconds = 20) where T : Form
    {
        for (int i = 0; i < seconds * 20; i++)
        {
            lock (_seen)
            {
                T form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible && f.IsHandleCreated && _seen.Add(f));
                if (form != null) return form;
            }
            Thread.Sleep(50);
        }
        throw new TimeoutException(typeof(T).Name + " did not open");
    }

    public void Dispose()
    {
        _stop = true;
        _thread.Join();
    }
}

static class Reflect
{
    const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;

    public static object Call(object target, string name, params object[] args)
    {
        Type type = target as Type ?? target.GetType();
        return type.GetMethod(name, Any).Invoke(target is Type ? null : target, args);
    }

    public static T Get<T>(object target, string name)
    {
        Type type = target as Type ?? target.GetType();
        return (T)type.GetField(name, Any).GetValue(target is Type ? null : target);
    }
}

/// <summary>
/// One UI thread for the whole test run: Mono's WinForms serves one such thread well (it posts
/// every await continuation to a control made on the first one), as the program has.
/// </summary>
static class Ui
{
    static readonly Control Invoker = StartThread();

    static Control StartThread()
    {
        Control invoker = null;
        var ready = new ManualResetEventSlim();
        var thread = new Thread(() =>
        {
            RuntimeHelpers.RunClassConstructor(typeof(WindowsFormsSynchronizationContext).TypeHandle);
            invoker = new Control();
            invoker.CreateControl();
            ready.Set();
            while (true)
            {
                // Application.Exit ends one loop and takes its context away; the next test needs both
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
                Application.Run();
            }
        });
        thread.SetApartmentState(ApartmentState.STA);
        thread.IsBackground = true;
        thread.Start();
        ready.Wait();
        return invoker;
    }

    public static T Do<T>(Func<T> action) => (T)Invoker.Invoke(action);

    public static void Do(Action action) => Invoker.Invoke(action);

    /// <summary>Starts the action on the UI thread without waiting, for one that opens a modal window.</summary>
    public static Task Post(Func<Task> action)
    {
        var done = new TaskCompletionSource<bool>();
        Invoker.BeginInvoke(new Action(async () =>
        {
            try
            {
                await action();
                done.SetResult(true);
            }
            catch (Exception ex)
            {
                done.SetException(ex);
            }
        }));
        return done.Task;
    }

    /// <summary>Runs the program's entry point, as a start from the shell would.</summary>
    public static Task RunMain(params string[] args) => Post(async () =>
    {
        await (Task)Reflect.Call(typeof(Program), "Main", new object[] { args });
        // Mono's named mutexes live per process: free this start's one, as its end would.
        var mutex = Reflect.Get<Mutex>(typeof(Program), "singleInstanceMutex");
        mutex.ReleaseMutex();
        mutex.Dispose();
    });

    /// <summary>The main window as Program.RunMainForm makes it, shown.</summary>
    public static Form1 ShowMainWindow(string email, params string[] args) => Do(() =>
    {
        var form = new Form1(email, "sifre", new DateTime(2026, 1, 31), args, "");
        form.Show();
        return form;
    });

    public static IEnumerable<Control> All(Control parent) => parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

    /// <summary>Waits until the condition, read on the UI thread, holds.</summary>
    public static void Until(Func<bool> condition, int seconds = 20)
    {
        for (int i = 0; i < seconds * 20 && !Do(condition); i++)
        {
            Thread.Sleep(50);
        }
        Assert.True(Do(condition), "condition not met in time");
    }
}
