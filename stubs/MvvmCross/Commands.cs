// Stand-in for MvvmCross 7 commands (not served): IMvxCommand(+<T>), IMvxAsyncCommand(+<T>), MvxCommand(+<T>) and
// MvxAsyncCommand(+<T>) with CanExecute, RaiseCanExecuteChanged, ExecuteAsync, cancellation and the no-concurrent-runs rule.
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using MvvmCross.Logging;

namespace MvvmCross.Commands
{
    public interface IMvxCommand : ICommand
    {
        void RaiseCanExecuteChanged();
        void Execute();
        bool CanExecute();
    }

    public interface IMvxCommand<in T> : IMvxCommand
    {
        void Execute(T parameter);
        bool CanExecute(T parameter);
    }

    public interface IMvxAsyncCommand : IMvxCommand
    {
        Task ExecuteAsync(object parameter = null);
        void Cancel();
        bool IsRunning { get; }
    }

    public interface IMvxAsyncCommand<in T> : IMvxCommand<T>
    {
        Task ExecuteAsync(T parameter);
        void Cancel();
        bool IsRunning { get; }
    }

    public abstract class MvxCommandBase
    {
        /// <summary>
        /// Handlers are held strongly in this stub, so a subscriber stays alive until it
        /// unsubscribes, unlike MvvmCross, which by default holds CanExecuteChanged handlers
        /// weakly.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// This stub raises the event on the calling thread, whereas MvvmCross can marshal it to
        /// the main thread when its settings ask for that.
        /// </summary>
        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);

        internal static T Cast<T>(object parameter)
        {
            if (parameter is T typed)
                return typed;
            if (parameter == null)
                return default(T);
            var target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (target.IsEnum)
                return (T)Enum.ToObject(target, parameter);
            return (T)Convert.ChangeType(parameter, target, CultureInfo.InvariantCulture);
        }
    }

    public class MvxCommand : MvxCommandBase, IMvxCommand
    {
        readonly Action _execute;
        readonly Func<bool> _canExecute;

        public MvxCommand(Action execute, Func<bool> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public bool CanExecute(object parameter) => _canExecute == null || _canExecute();
        public bool CanExecute() => CanExecute(null);

        public void Execute(object parameter)
        {
            if (CanExecute(parameter))
                _execute();
        }

        public void Execute() => Execute(null);
    }

    public class MvxCommand<T> : MvxCommandBase, IMvxCommand<T>
    {
        readonly Action<T> _execute;
        readonly Func<T, bool> _canExecute;

        public MvxCommand(Action<T> execute, Func<T, bool> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public bool CanExecute(object parameter) => _canExecute == null || _canExecute(Cast<T>(parameter));
        public bool CanExecute() => CanExecute(null);
        public bool CanExecute(T parameter) => _canExecute == null || _canExecute(parameter);

        public void Execute(object parameter)
        {
            if (CanExecute(parameter))
                _execute(Cast<T>(parameter));
        }

        public void Execute() => Execute(null);

        public void Execute(T parameter)
        {
            if (CanExecute(parameter))
                _execute(parameter);
        }
    }

    /// <summary>
    /// Runs an async action; while it runs (and concurrent runs are not allowed) CanExecute is false and another
    /// ExecuteAsync returns at once. ExecuteAsync passes the action's exception on; Execute (fire and forget, as a
    /// view calls it) writes it to the log.
    /// </summary>
    public abstract class MvxAsyncCommandBase : MvxCommandBase
    {
        readonly object _syncRoot = new object();
        readonly bool _allowConcurrentExecutions;
        CancellationTokenSource _cancellationTokenSource;
        int _concurrentExecutions;

        protected MvxAsyncCommandBase(bool allowConcurrentExecutions)
        {
            _allowConcurrentExecutions = allowConcurrentExecutions;
        }

        public bool IsRunning => _concurrentExecutions > 0;

        public void Cancel()
        {
            lock (_syncRoot)
                _cancellationTokenSource?.Cancel();
        }

        protected abstract bool CanExecuteImpl(object parameter);
        protected abstract Task ExecuteAsyncImpl(object parameter, CancellationToken cancellationToken);

        public bool CanExecute(object parameter)
        {
            if (!_allowConcurrentExecutions && IsRunning)
                return false;
            return CanExecuteImpl(parameter);
        }

        public bool CanExecute() => CanExecute(null);

        protected async Task ExecuteAsync(object parameter, bool hideCanceledException)
        {
            CancellationToken token;
            lock (_syncRoot)
            {
                if (!_allowConcurrentExecutions && _concurrentExecutions > 0)
                    return;
                _concurrentExecutions++;
                if (_cancellationTokenSource == null)
                    _cancellationTokenSource = new CancellationTokenSource();
                token = _cancellationTokenSource.Token;
            }
            RaiseCanExecuteChanged();
            try
            {
                await ExecuteAsyncImpl(parameter, token).ConfigureAwait(true);
            }
            catch (OperationCanceledException) when (hideCanceledException)
            {
            }
            finally
            {
                lock (_syncRoot)
                {
                    _concurrentExecutions--;
                    if (_concurrentExecutions == 0)
                    {
                        _cancellationTokenSource?.Dispose();
                        _cancellationTokenSource = null;
                    }
                }
                RaiseCanExecuteChanged();
            }
        }

        public async void Execute(object parameter)
        {
            if (!CanExecute(parameter))
                return;
            try
            {
                await ExecuteAsync(parameter, true).ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                (MvxLog.Instance ?? new SerilogMvxLogProvider().GetLogFor(GetType())).ErrorException("MvxAsyncCommand : exception executing task", ex);
            }
        }

        public void Execute() => Execute(null);
    }

    public class MvxAsyncCommand : MvxAsyncCommandBase, IMvxAsyncCommand
    {
        readonly Func<CancellationToken, Task> _execute;
        readonly Func<bool> _canExecute;

        public MvxAsyncCommand(Func<Task> execute, Func<bool> canExecute = null, bool allowConcurrentExecutions = false)
            : this(execute == null ? (Func<CancellationToken, Task>)null : _ => execute(), canExecute, allowConcurrentExecutions) { }

        public MvxAsyncCommand(Func<CancellationToken, Task> execute, Func<bool> canExecute = null, bool allowConcurrentExecutions = false)
            : base(allowConcurrentExecutions)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        protected override bool CanExecuteImpl(object parameter) => _canExecute == null || _canExecute();

        protected override Task ExecuteAsyncImpl(object parameter, CancellationToken cancellationToken) => _execute(cancellationToken) ?? Task.CompletedTask;

        public Task ExecuteAsync(object parameter = null) => ExecuteAsync(parameter, false);
    }

    public class MvxAsyncCommand<T> : MvxAsyncCommandBase, IMvxAsyncCommand<T>
    {
        readonly Func<T, CancellationToken, Task> _execute;
        readonly Func<T, bool> _canExecute;

        public MvxAsyncCommand(Func<T, Task> execute, Func<T, bool> canExecute = null, bool allowConcurrentExecutions = false)
            : this(execute == null ? (Func<T, CancellationToken, Task>)null : (p, _) => execute(p), canExecute, allowConcurrentExecutions) { }

        public MvxAsyncCommand(Func<T, CancellationToken, Task> execute, Func<T, bool> canExecute = null, bool allowConcurrentExecutions = false)
            : base(allowConcurrentExecutions)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        protected override bool CanExecuteImpl(object parameter) => _canExecute == null || _canExecute(Cast<T>(parameter));

        protected override Task ExecuteAsyncImpl(object parameter, CancellationToken cancellationToken) => _execute(Cast<T>(parameter), cancellationToken) ?? Task.CompletedTask;

        public Task ExecuteAsync(T parameter) => ExecuteAsync(parameter, false);

        public void Execute(T parameter) => Execute((object)parameter);

        public bool CanExecute(T parameter) => CanExecute((object)parameter);
    }
}
