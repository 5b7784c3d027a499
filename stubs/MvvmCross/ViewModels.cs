// Stand-in for MvvmCross 7 view models (not served): MvxNotifyPropertyChanged, the IMvxViewModel family with its lifecycle
// virtuals, MvxViewModel(+<TParameter>, <TParameter,TResult>), MvxViewModelResult<TResult>, MvxNavigationViewModel(+generics),
// MvxObservableCollection, MvxNotifyTask, bundles, requests and presentation hints.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using MvvmCross.Logging;
using MvvmCross.Navigation;

namespace MvvmCross.ViewModels
{
    public class MvxPropertyChangingEventArgs<T> : PropertyChangingEventArgs
    {
        public MvxPropertyChangingEventArgs(string propertyName, T newValue) : base(propertyName)
        {
            NewValue = newValue;
        }

        public T NewValue { get; }
        public bool Cancel { get; set; }
    }

    public interface IMvxNotifyPropertyChanged : INotifyPropertyChanged, INotifyPropertyChanging
    {
        bool RaisePropertyChanging<T>(T newValue, Expression<Func<T>> property);
        bool RaisePropertyChanging<T>(T newValue, string whichProperty);
        bool RaisePropertyChanging<T>(MvxPropertyChangingEventArgs<T> changingArgs);
        Task RaisePropertyChanged<T>(Expression<Func<T>> property);
        Task RaisePropertyChanged(string whichProperty);
        Task RaisePropertyChanged(PropertyChangedEventArgs changedArgs);
    }

    /// <summary>Raises PropertyChanged on the main thread: inline there, else posted to it.</summary>
    public abstract class MvxNotifyPropertyChanged : IMvxNotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public event PropertyChangingEventHandler PropertyChanging;

        internal static string GetPropertyName<T>(Expression<Func<T>> property)
        {
            var body = property.Body is UnaryExpression unary ? unary.Operand : property.Body;
            if (body is MemberExpression member)
                return member.Member.Name;
            throw new ArgumentException("The expression must name a property, e.g. () => Name", nameof(property));
        }

        public bool RaisePropertyChanging<T>(T newValue, Expression<Func<T>> property) => RaisePropertyChanging(newValue, GetPropertyName(property));

        public bool RaisePropertyChanging<T>(T newValue, string whichProperty) => RaisePropertyChanging(new MvxPropertyChangingEventArgs<T>(whichProperty, newValue));

        public virtual bool RaisePropertyChanging<T>(MvxPropertyChangingEventArgs<T> changingArgs)
        {
            PropertyChanging?.Invoke(this, changingArgs);
            return !changingArgs.Cancel;
        }

        public Task RaisePropertyChanged<T>(Expression<Func<T>> property) => RaisePropertyChanged(GetPropertyName(property));

        public virtual Task RaisePropertyChanged([CallerMemberName] string whichProperty = "") => RaisePropertyChanged(new PropertyChangedEventArgs(whichProperty));

        public virtual Task RaiseAllPropertiesChanged() => RaisePropertyChanged(new PropertyChangedEventArgs(string.Empty));

        public virtual Task RaisePropertyChanged(PropertyChangedEventArgs changedArgs)
        {
            var dispatcher = Base.MvxMainThread.Dispatcher;
            if (PropertyChanged != null && !dispatcher.IsOnMainThread)
                dispatcher.RequestMainThreadAction(() => PropertyChanged?.Invoke(this, changedArgs));
            else
                PropertyChanged?.Invoke(this, changedArgs);
            return Task.CompletedTask;
        }

        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
                return false;
            if (!RaisePropertyChanging(value, propertyName))
                return false;
            storage = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        protected virtual void SetProperty<T>(ref T storage, T value, Action<bool> action, [CallerMemberName] string propertyName = null)
        {
            action?.Invoke(SetProperty(ref storage, value, propertyName));
        }
    }

    public interface IMvxBundle
    {
        IDictionary<string, string> Data { get; }
    }

    public class MvxBundle : IMvxBundle
    {
        public MvxBundle() : this(new Dictionary<string, string>()) { }

        public MvxBundle(IDictionary<string, string> data)
        {
            Data = data ?? new Dictionary<string, string>();
        }

        public IDictionary<string, string> Data { get; }
    }

    public class MvxPresentationHint
    {
        public MvxPresentationHint() : this(new MvxBundle()) { }

        public MvxPresentationHint(MvxBundle body)
        {
            Body = body ?? new MvxBundle();
        }

        public MvxPresentationHint(IDictionary<string, string> hints) : this(new MvxBundle(hints)) { }

        public MvxBundle Body { get; private set; }
    }

    /// <summary>The hint that the navigation service passes to the view dispatcher to close a view model.</summary>
    public class MvxClosePresentationHint : MvxPresentationHint
    {
        public MvxClosePresentationHint(IMvxViewModel viewModelToClose)
        {
            ViewModelToClose = viewModelToClose;
        }

        public IMvxViewModel ViewModelToClose { get; }
    }

    /// <summary>
    /// What a presenter is asked to show: the view-model type and, when the navigation service built it already, the
    /// view-model instance (prepared and with Initialize started).
    /// </summary>
    public class MvxViewModelRequest
    {
        public MvxViewModelRequest() { }

        public MvxViewModelRequest(Type viewModelType, IMvxBundle parameterBundle = null, IMvxBundle presentationBundle = null)
        {
            ViewModelType = viewModelType;
            ParameterValues = parameterBundle?.Data;
            PresentationValues = presentationBundle?.Data;
        }

        public Type ViewModelType { get; set; }
        public IMvxViewModel ViewModelInstance { get; set; }
        public IDictionary<string, string> ParameterValues { get; set; }
        public IDictionary<string, string> PresentationValues { get; set; }
    }

    public class MvxViewModelRequest<TViewModel> : MvxViewModelRequest where TViewModel : IMvxViewModel
    {
        public MvxViewModelRequest(IMvxBundle parameterBundle = null, IMvxBundle presentationBundle = null)
            : base(typeof(TViewModel), parameterBundle, presentationBundle) { }
    }

    public class MvxViewModelInstanceRequest : MvxViewModelRequest
    {
        public MvxViewModelInstanceRequest(Type viewModelType) : base(viewModelType) { }

        public MvxViewModelInstanceRequest(IMvxViewModel viewModelInstance) : base(viewModelInstance.GetType())
        {
            ViewModelInstance = viewModelInstance;
        }
    }

    public interface IMvxViewModel
    {
        void ViewCreated();
        void ViewAppearing();
        void ViewAppeared();
        void ViewDisappearing();
        void ViewDisappeared();
        void ViewDestroy(bool viewFinishing = true);
        void Init(IMvxBundle parameters);
        void ReloadState(IMvxBundle state);
        void Start();
        void Prepare();
        Task Initialize();
        MvxNotifyTask InitializeTask { get; set; }
    }

    public interface IMvxViewModel<in TParameter> : IMvxViewModel
    {
        void Prepare(TParameter parameter);
    }

    public interface IMvxViewModelResult<TResult> : IMvxViewModel
    {
        TaskCompletionSource<object> CloseCompletionSource { get; set; }
    }

    public interface IMvxViewModel<in TParameter, TResult> : IMvxViewModel<TParameter>, IMvxViewModelResult<TResult>
    {
    }

    public abstract class MvxViewModel : MvxNotifyPropertyChanged, IMvxViewModel
    {
        public virtual void ViewCreated() { }
        public virtual void ViewAppearing() { }
        public virtual void ViewAppeared() { }
        public virtual void ViewDisappearing() { }
        public virtual void ViewDisappeared() { }
        public virtual void ViewDestroy(bool viewFinishing = true) { }
        public void Init(IMvxBundle parameters) { }
        public void ReloadState(IMvxBundle state) { }
        public virtual void Start() { }
        public virtual void Prepare() { }
        public virtual Task Initialize() => Task.CompletedTask;
        public MvxNotifyTask InitializeTask { get; set; }
    }

    public abstract class MvxViewModel<TParameter> : MvxViewModel, IMvxViewModel<TParameter>
    {
        public abstract void Prepare(TParameter parameter);
    }

    /// <summary>
    /// A view model that hands a result back to Navigate&lt;..., TResult&gt;: Close(this, result) completes it; being destroyed
    /// without a result (e.g. the back button) completes it with default(TResult).
    /// </summary>
    public abstract class MvxViewModelResult<TResult> : MvxViewModel, IMvxViewModelResult<TResult>
    {
        public TaskCompletionSource<object> CloseCompletionSource { get; set; }

        public override void ViewDestroy(bool viewFinishing = true)
        {
            if (viewFinishing && CloseCompletionSource != null && !CloseCompletionSource.Task.IsCompleted)
                CloseCompletionSource.TrySetCanceled();
            base.ViewDestroy(viewFinishing);
        }
    }

    public abstract class MvxViewModel<TParameter, TResult> : MvxViewModelResult<TResult>, IMvxViewModel<TParameter, TResult>
    {
        public abstract void Prepare(TParameter parameter);
    }

    public abstract class MvxNavigationViewModel : MvxViewModel
    {
        protected MvxNavigationViewModel(IMvxLogProvider logProvider, IMvxNavigationService navigationService)
        {
            LogProvider = logProvider;
            NavigationService = navigationService;
        }

        IMvxLog _log;
        protected virtual IMvxNavigationService NavigationService { get; }
        protected virtual IMvxLogProvider LogProvider { get; }
        protected virtual IMvxLog Log => _log ?? (_log = LogProvider?.GetLogFor(GetType()));
    }

    public abstract class MvxNavigationViewModel<TParameter> : MvxViewModel<TParameter>
    {
        protected MvxNavigationViewModel(IMvxLogProvider logProvider, IMvxNavigationService navigationService)
        {
            LogProvider = logProvider;
            NavigationService = navigationService;
        }

        IMvxLog _log;
        protected virtual IMvxNavigationService NavigationService { get; }
        protected virtual IMvxLogProvider LogProvider { get; }
        protected virtual IMvxLog Log => _log ?? (_log = LogProvider?.GetLogFor(GetType()));
    }

    public abstract class MvxNavigationViewModel<TParameter, TResult> : MvxViewModel<TParameter, TResult>
    {
        protected MvxNavigationViewModel(IMvxLogProvider logProvider, IMvxNavigationService navigationService)
        {
            LogProvider = logProvider;
            NavigationService = navigationService;
        }

        IMvxLog _log;
        protected virtual IMvxNavigationService NavigationService { get; }
        protected virtual IMvxLogProvider LogProvider { get; }
        protected virtual IMvxLog Log => _log ?? (_log = LogProvider?.GetLogFor(GetType()));
    }

    /// <summary>An ObservableCollection with range operations that raise one change event each.</summary>
    public class MvxObservableCollection<T> : ObservableCollection<T>
    {
        public MvxObservableCollection() { }

        public MvxObservableCollection(IEnumerable<T> items) : base(items ?? Enumerable.Empty<T>()) { }

        void RaiseReset()
        {
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public void AddRange(IEnumerable<T> items)
        {
            if (items == null)
                throw new ArgumentNullException(nameof(items));
            CheckReentrancy();
            foreach (var item in items.ToList())
                Items.Add(item);
            RaiseReset();
        }
    }

    /// <summary>
    /// Watches a task for bindings: the task starts at once; when it ends the status properties are raised, and a fault is
    /// handed to onException (it is not rethrown).
    /// </summary>
    public sealed class MvxNotifyTask : INotifyPropertyChanged
    {
        readonly Action<Exception> _onException;

        MvxNotifyTask(Task task, Action<Exception> onException)
        {
            Task = task;
            _onException = onException;
            TaskCompleted = MonitorTaskAsync(task);
        }

        async Task MonitorTaskAsync(Task task)
        {
            try
            {
                await task.ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                try { _onException?.Invoke(ex); }
                catch (Exception handlerException) { MvxLog.Instance?.Error(handlerException, "MvxNotifyTask: exception in the onException handler"); }
                if (_onException == null)
                    MvxLog.Instance?.Error(ex, "MvxNotifyTask: the watched task failed");
            }
            finally
            {
                NotifyProperties(task);
            }
        }

        void NotifyProperties(Task task)
        {
            var changed = PropertyChanged;
            if (changed == null)
                return;
            if (task.IsCanceled)
            {
                changed(this, new PropertyChangedEventArgs(nameof(Status)));
                changed(this, new PropertyChangedEventArgs(nameof(IsCanceled)));
            }
            else if (task.IsFaulted)
            {
                changed(this, new PropertyChangedEventArgs(nameof(Exception)));
                changed(this, new PropertyChangedEventArgs(nameof(InnerException)));
                changed(this, new PropertyChangedEventArgs(nameof(ErrorMessage)));
                changed(this, new PropertyChangedEventArgs(nameof(Status)));
                changed(this, new PropertyChangedEventArgs(nameof(IsFaulted)));
            }
            else
            {
                changed(this, new PropertyChangedEventArgs(nameof(Status)));
                changed(this, new PropertyChangedEventArgs(nameof(IsSuccessfullyCompleted)));
            }
            changed(this, new PropertyChangedEventArgs(nameof(IsCompleted)));
            changed(this, new PropertyChangedEventArgs(nameof(IsNotCompleted)));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public Task Task { get; }
        public Task TaskCompleted { get; }
        public TaskStatus Status => Task.Status;
        public bool IsCompleted => Task.IsCompleted;
        public bool IsNotCompleted => !Task.IsCompleted;
        public bool IsSuccessfullyCompleted => Task.Status == TaskStatus.RanToCompletion;
        public bool IsCanceled => Task.IsCanceled;
        public bool IsFaulted => Task.IsFaulted;
        public AggregateException Exception => Task.Exception;
        public Exception InnerException => Exception?.InnerException;
        public string ErrorMessage => InnerException?.Message;

        public static MvxNotifyTask Create(Task task, Action<Exception> onException = null) => new MvxNotifyTask(task, onException);

        public static MvxNotifyTask Create(Func<Task> asyncAction, Action<Exception> onException = null)
        {
            Task task;
            try { task = asyncAction(); }
            catch (Exception ex) { task = Task.FromException(ex); }
            return new MvxNotifyTask(task ?? Task.CompletedTask, onException);
        }
    }
}
