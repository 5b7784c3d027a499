// Stand-in for MvvmCross 7 navigation (not served): IMvxNavigationService and MvxNavigationService (view models built through
// IoC by the IMvxViewModelLoader, Prepare()/Prepare(param)/Initialize run, results handed back on Close), the view-model
// loader, the main-thread dispatchers (inline here, on the UI thread on a platform), the view dispatcher and the
// presenter hook IMvxViewPresenter.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Base;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;
using MvvmCross.Views;

namespace MvvmCross.Navigation.EventArguments
{
    /// <summary>
    /// Moves view models on and off screen. The navigation service raises its before and after
    /// events and has the loader build and prepare the view model. It then hands the request to the
    /// view dispatcher and awaits the view model's Initialize task. Navigations that return a
    /// result wait on the view model's CloseCompletionSource until Close supplies a value, or until
    /// the token cancels. The view dispatcher passes shows and closes to a presenter, the one given
    /// or one registered in IoC.
    /// </summary>
    public enum NavigationMode
    {
        Show,
        Close
    }

    public interface IMvxNavigateEventArgs
    {
        IMvxViewModel ViewModel { get; }
        NavigationMode Mode { get; }
        bool Cancel { get; set; }
        CancellationToken CancellationToken { get; }
    }

    public class MvxNavigateEventArgs : EventArgs, IMvxNavigateEventArgs
    {
        public MvxNavigateEventArgs(IMvxViewModel viewModel, NavigationMode mode, CancellationToken cancellationToken = default(CancellationToken))
        {
            ViewModel = viewModel;
            Mode = mode;
            CancellationToken = cancellationToken;
        }

        public IMvxViewModel ViewModel { get; }
        public NavigationMode Mode { get; }
        public bool Cancel { get; set; }
        public CancellationToken CancellationToken { get; }
    }

    public class ChangePresentationEventArgs : EventArgs
    {
        public ChangePresentationEventArgs(MvxPresentationHint hint) { Hint = hint; }
        public MvxPresentationHint Hint { get; }
        public bool? Result { get; set; }
    }

    public delegate void BeforeNavigateEventHandler(object sender, IMvxNavigateEventArgs e);
    public delegate void AfterNavigateEventHandler(object sender, IMvxNavigateEventArgs e);
    public delegate void BeforeCloseEventHandler(object sender, IMvxNavigateEventArgs e);
    public delegate void AfterCloseEventHandler(object sender, IMvxNavigateEventArgs e);
    public delegate void BeforeChangePresentationEventHandler(object sender, ChangePresentationEventArgs e);
    public delegate void AfterChangePresentationEventHandler(object sender, ChangePresentationEventArgs e);
}

namespace MvvmCross.Base
{
    public interface IMvxMainThreadDispatcher
    {
        bool RequestMainThreadAction(Action action, bool maskExceptions = true);
        bool IsOnMainThread { get; }
    }

    /// <summary>
    /// Runs actions on the platform's main thread: inline when the caller is on it, else posted there (PostToMainThread).
    /// This base has no main thread of its own and takes every thread for it; a platform's dispatcher overrides both.
    /// </summary>
    public class MvxMainThreadAsyncDispatcher : IMvxMainThreadDispatcher
    {
        /// <summary>
        /// The library's MvxMainThreadAsyncDispatcher is abstract and leaves IsOnMainThread to each
        /// platform. This class is concrete and reports true on every thread, so unless a subclass
        /// overrides this, RequestMainThreadAction and OnMainThread run their action inline on the
        /// calling thread.
        /// </summary>
        public virtual bool IsOnMainThread => true;

        protected virtual void PostToMainThread(Action action) => action();

        public virtual bool RequestMainThreadAction(Action action, bool maskExceptions = true)
        {
            void Masked()
            {
                try
                {
                    action();
                }
                catch (Exception ex) when (maskExceptions)
                {
                    Logging.MvxLog.Instance?.Log(Logging.MvxLogLevel.Error, () => "Exception masked in main-thread action", ex);
                }
            }
            if (IsOnMainThread)
                Masked();
            else
                PostToMainThread(Masked);
            return true;
        }

        /// <summary>Runs the action on the main thread and hands back its result when it has finished there.</summary>
        protected Task<T> OnMainThread<T>(Func<Task<T>> action)
        {
            if (IsOnMainThread)
                return action();
            var result = new TaskCompletionSource<T>();
            PostToMainThread(async () =>
            {
                try { result.SetResult(await action().ConfigureAwait(true)); }
                catch (Exception ex) { result.SetException(ex); }
            });
            return result.Task;
        }
    }

    public static class MvxMainThread
    {
        public static IMvxMainThreadDispatcher Dispatcher => Mvx.IoCProvider.TryResolve<IMvxMainThreadDispatcher>(out var d) ? d : new MvxMainThreadAsyncDispatcher();
    }
}

namespace MvvmCross.Presenters
{
    /// <summary>
    /// The presenter hook for a platform: Show gets each view model that the navigation service shows (request.ViewModelType
    /// and request.ViewModelInstance, already prepared and with Initialize started); the presenter makes the view and runs
    /// the lifecycle (ViewCreated, ViewAppearing, ViewAppeared; on Close ViewDisappearing, ViewDisappeared, ViewDestroy).
    /// </summary>
    public interface IMvxViewPresenter
    {
        Task<bool> Show(MvxViewModelRequest request);
        Task<bool> ChangePresentation(MvxPresentationHint hint);
        Task<bool> Close(IMvxViewModel viewModel);
    }
}

namespace MvvmCross.Views
{
    public interface IMvxViewDispatcher : IMvxMainThreadDispatcher
    {
        Task<bool> ShowViewModel(MvxViewModelRequest request);
        Task<bool> ChangePresentation(MvxPresentationHint hint);
    }

    /// <summary>
    /// Hands shows and closes to the presenter (the one given, else an IMvxViewPresenter registered in IoC) on the main
    /// thread; with no presenter it runs the view-model lifecycle itself, as a view would, and keeps the shown view models
    /// in Shown.
    /// </summary>
    public class MvxViewDispatcher : MvxMainThreadAsyncDispatcher, IMvxViewDispatcher
    {
        readonly IMvxViewPresenter _presenter;
        readonly List<IMvxViewModel> _shown = new List<IMvxViewModel>();

        public MvxViewDispatcher(IMvxViewPresenter presenter = null)
        {
            _presenter = presenter;
        }

        public virtual IMvxViewPresenter Presenter => _presenter ?? (Mvx.IoCProvider.TryResolve<IMvxViewPresenter>(out var p) ? p : null);

        /// <summary>View models shown and not yet closed, when no presenter is there (the last is on top).</summary>
        public IReadOnlyList<IMvxViewModel> Shown
        {
            get { lock (_shown) return _shown.ToArray(); }
        }

        public virtual Task<bool> ShowViewModel(MvxViewModelRequest request) => OnMainThread(async () =>
        {
            var presenter = Presenter;
            if (presenter != null)
                return await presenter.Show(request).ConfigureAwait(true);
            // The library's view dispatcher hands every show to its presenter. With no presenter,
            // this one loads the view model itself if the request carries none, records it in
            // Shown, and calls ViewCreated, ViewAppearing and ViewAppeared in place of a view.
            var viewModel = request.ViewModelInstance ?? Mvx.IoCProvider.Resolve<IMvxViewModelLoader>().LoadViewModel(request, null);
            request.ViewModelInstance = viewModel;
            lock (_shown) _shown.Add(viewModel);
            viewModel.ViewCreated();
            viewModel.ViewAppearing();
            viewModel.ViewAppeared();
            return true;
        });

        public virtual Task<bool> ChangePresentation(MvxPresentationHint hint) => OnMainThread(async () =>
        {
            var presenter = Presenter;
            if (hint is MvxClosePresentationHint close)
            {
                if (presenter != null)
                    return await presenter.Close(close.ViewModelToClose).ConfigureAwait(true);
                var viewModel = close.ViewModelToClose;
                lock (_shown) _shown.Remove(viewModel);
                viewModel.ViewDisappearing();
                viewModel.ViewDisappeared();
                viewModel.ViewDestroy(true);
                return true;
            }
            if (presenter != null)
                return await presenter.ChangePresentation(hint).ConfigureAwait(true);
            return false;
        });
    }
}

namespace MvvmCross.ViewModels
{
    public interface IMvxViewModelLoader
    {
        IMvxViewModel LoadViewModel(MvxViewModelRequest request, IMvxBundle savedState, Navigation.EventArguments.IMvxNavigateEventArgs navigationArgs = null);
        IMvxViewModel LoadViewModel<TParameter>(MvxViewModelRequest request, TParameter param, IMvxBundle savedState, Navigation.EventArguments.IMvxNavigateEventArgs navigationArgs = null);
        IMvxViewModel ReloadViewModel(IMvxViewModel viewModel, MvxViewModelRequest request, IMvxBundle savedState, Navigation.EventArguments.IMvxNavigateEventArgs navigationArgs = null);
    }

    /// <summary>
    /// Builds a view model through IoC (IoCConstruct) and runs its Init methods, Start, Prepare(), Prepare(param) and Initialize
    /// (started and kept in InitializeTask; the navigation service awaits it after the view model is shown).
    /// </summary>
    public class MvxViewModelLoader : IMvxViewModelLoader
    {
        public IMvxViewModel LoadViewModel(MvxViewModelRequest request, IMvxBundle savedState, Navigation.EventArguments.IMvxNavigateEventArgs navigationArgs = null)
        {
            if (request.ViewModelInstance != null)
                return request.ViewModelInstance;
            var viewModel = (IMvxViewModel)Mvx.IoCProvider.IoCConstruct(request.ViewModelType);
            RunViewModelLifecycle(viewModel, savedState, request);
            return viewModel;
        }

        public IMvxViewModel LoadViewModel<TParameter>(MvxViewModelRequest request, TParameter param, IMvxBundle savedState, Navigation.EventArguments.IMvxNavigateEventArgs navigationArgs = null)
        {
            if (request.ViewModelInstance != null)
                return request.ViewModelInstance;
            var viewModel = (IMvxViewModel)Mvx.IoCProvider.IoCConstruct(request.ViewModelType);
            RunViewModelLifecycle(viewModel, param, savedState, request);
            return viewModel;
        }

        /// <summary>Runs the lifecycle (Prepare, Initialize) on a view model that was built elsewhere.</summary>
        public IMvxViewModel ReloadViewModel(IMvxViewModel viewModel, MvxViewModelRequest request, IMvxBundle savedState, Navigation.EventArguments.IMvxNavigateEventArgs navigationArgs = null)
        {
            RunViewModelLifecycle(viewModel, savedState, request);
            return viewModel;
        }

        public virtual void RunViewModelLifecycle(IMvxViewModel viewModel, IMvxBundle savedState, MvxViewModelRequest request)
        {
            viewModel.Init(new MvxBundle(request?.ParameterValues));
            CallInitMethods(viewModel, request);
            if (savedState != null)
                viewModel.ReloadState(savedState);
            viewModel.Start();
            viewModel.Prepare();
            viewModel.InitializeTask = MvxNotifyTask.Create(() => viewModel.Initialize());
        }

        public virtual void RunViewModelLifecycle<TParameter>(IMvxViewModel viewModel, TParameter param, IMvxBundle savedState, MvxViewModelRequest request)
        {
            viewModel.Init(new MvxBundle(request?.ParameterValues));
            CallInitMethods(viewModel, request);
            if (savedState != null)
                viewModel.ReloadState(savedState);
            viewModel.Start();
            viewModel.Prepare();
            if (viewModel is IMvxViewModel<TParameter> withParameter)
                withParameter.Prepare(param);
            viewModel.InitializeTask = MvxNotifyTask.Create(() => viewModel.Initialize());
        }

        /// <summary>
        /// Calls the view model's own public Init methods (all but Init(IMvxBundle)) with the request's parameter values by
        /// name, converted from string; a parameter without a value gets its type's default.
        /// </summary>
        static void CallInitMethods(IMvxViewModel viewModel, MvxViewModelRequest request)
        {
            foreach (var init in viewModel.GetType().GetMethods())
            {
                var parameters = init.GetParameters();
                if (init.Name != "Init" || init.IsStatic || (parameters.Length == 1 && parameters[0].ParameterType == typeof(IMvxBundle)))
                    continue;
                var values = new object[parameters.Length];
                for (var i = 0; i < parameters.Length; i++)
                {
                    var type = parameters[i].ParameterType;
                    // Values are converted with Convert.ChangeType, which throws
                    // InvalidCastException for target types such as enums or Guid that the
                    // library's own string parser reads. Such a throw leaves RunViewModelLifecycle
                    // before Start and Prepare are called.
                    values[i] = request?.ParameterValues != null && request.ParameterValues.TryGetValue(parameters[i].Name, out var text)
                        ? Convert.ChangeType(text, type, System.Globalization.CultureInfo.InvariantCulture)
                        : type.IsValueType ? Activator.CreateInstance(type) : null;
                }
                init.Invoke(viewModel, values);
            }
        }
    }
}

namespace MvvmCross.Navigation
{
    using MvvmCross.Navigation.EventArguments;

    public interface IMvxNavigationService
    {
        event BeforeNavigateEventHandler BeforeNavigate;
        event AfterNavigateEventHandler AfterNavigate;
        event BeforeCloseEventHandler BeforeClose;
        event AfterCloseEventHandler AfterClose;
        event BeforeChangePresentationEventHandler BeforeChangePresentation;
        event AfterChangePresentationEventHandler AfterChangePresentation;

        Task<bool> Navigate(IMvxViewModel viewModel, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default(CancellationToken));
        Task<bool> Navigate(Type viewModelType, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default(CancellationToken));
        Task<bool> Navigate<TViewModel>(IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default(CancellationToken))
            where TViewModel : IMvxViewModel;
        Task<bool> Navigate<TViewModel, TParameter>(TParameter param, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default(CancellationToken))
            where TViewModel : IMvxViewModel<TParameter>;
        Task<TResult> Navigate<TViewModel, TParameter, TResult>(TParameter param, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default(CancellationToken))
            where TViewModel : IMvxViewModel<TParameter, TResult>;
        Task<TResult> Navigate<TViewModel, TResult>(IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default(CancellationToken))
            where TViewModel : IMvxViewModelResult<TResult>;
        Task<bool> ChangePresentation(MvxPresentationHint hint, CancellationToken cancellationToken = default(CancellationToken));
        Task<bool> Close(IMvxViewModel viewModel, CancellationToken cancellationToken = default(CancellationToken));
        Task<bool> Close<TResult>(IMvxViewModelResult<TResult> viewModel, TResult result, CancellationToken cancellationToken = default(CancellationToken));
    }

    /// <summary>
    /// Navigate: BeforeNavigate, view model built and prepared by the loader (Initialize started), handed to the view
    /// dispatcher (presenter, or the lifecycle run inline), Initialize awaited, AfterNavigate; the result forms then wait
    /// for Close(viewModel, result) (default(TResult) if the view model is destroyed without one). Close: BeforeClose, the
    /// dispatcher closes it (presenter.Close, or ViewDisappearing/ViewDisappeared/ViewDestroy inline), AfterClose.
    /// </summary>
    public class MvxNavigationService : IMvxNavigationService
    {
        IMvxViewDispatcher _viewDispatcher;

        public MvxNavigationService(IMvxViewModelLoader viewModelLoader, IMvxViewDispatcher viewDispatcher = null)
        {
            ViewModelLoader = viewModelLoader;
            _viewDispatcher = viewDispatcher;
        }

        public IMvxViewModelLoader ViewModelLoader { get; }

        /// <summary>The dispatcher given, else the one registered in IoC (MvxSetup registers it after the app's Initialize).</summary>
        public IMvxViewDispatcher ViewDispatcher => _viewDispatcher ?? (_viewDispatcher = Mvx.IoCProvider.Resolve<IMvxViewDispatcher>());

        public event BeforeNavigateEventHandler BeforeNavigate;
        public event AfterNavigateEventHandler AfterNavigate;
        public event BeforeCloseEventHandler BeforeClose;
        public event AfterCloseEventHandler AfterClose;
        public event BeforeChangePresentationEventHandler BeforeChangePresentation;
        public event AfterChangePresentationEventHandler AfterChangePresentation;

        protected virtual async Task<bool> Show(MvxViewModelRequest request, IMvxViewModel viewModel, CancellationToken cancellationToken)
        {
            var args = new MvxNavigateEventArgs(viewModel, NavigationMode.Show, cancellationToken);
            BeforeNavigate?.Invoke(this, args);
            if (args.Cancel || cancellationToken.IsCancellationRequested)
                return false;
            request.ViewModelInstance = viewModel;
            if (!await ViewDispatcher.ShowViewModel(request).ConfigureAwait(true) || cancellationToken.IsCancellationRequested)
                return false;
            if (viewModel.InitializeTask?.Task != null)
                await viewModel.InitializeTask.Task.ConfigureAwait(true);
            AfterNavigate?.Invoke(this, args);
            return true;
        }

        static MvxViewModelRequest Request(Type viewModelType, IMvxBundle presentationBundle)
            => new MvxViewModelRequest(viewModelType, null, presentationBundle);

        public virtual Task<bool> Navigate(IMvxViewModel viewModel, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = new MvxViewModelInstanceRequest(viewModel) { PresentationValues = presentationBundle?.Data };
            ViewModelLoader.ReloadViewModel(viewModel, request, null);
            return Show(request, viewModel, cancellationToken);
        }

        public virtual Task<bool> Navigate(Type viewModelType, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = Request(viewModelType, presentationBundle);
            var viewModel = ViewModelLoader.LoadViewModel(request, null);
            return Show(request, viewModel, cancellationToken);
        }

        public virtual Task<bool> Navigate<TViewModel>(IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default(CancellationToken))
            where TViewModel : IMvxViewModel
            => Navigate(typeof(TViewModel), presentationBundle, cancellationToken);

        public virtual Task<bool> Navigate<TViewModel, TParameter>(TParameter param, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default(CancellationToken))
            where TViewModel : IMvxViewModel<TParameter>
        {
            var request = Request(typeof(TViewModel), presentationBundle);
            var viewModel = ViewModelLoader.LoadViewModel(request, param, null);
            return Show(request, viewModel, cancellationToken);
        }

        public virtual Task<TResult> Navigate<TViewModel, TParameter, TResult>(TParameter param, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default(CancellationToken))
            where TViewModel : IMvxViewModel<TParameter, TResult>
        {
            var request = Request(typeof(TViewModel), presentationBundle);
            var viewModel = (IMvxViewModelResult<TResult>)ViewModelLoader.LoadViewModel(request, param, null);
            return ShowForResult(request, viewModel, cancellationToken);
        }

        public virtual Task<TResult> Navigate<TViewModel, TResult>(IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default(CancellationToken))
            where TViewModel : IMvxViewModelResult<TResult>
        {
            var request = Request(typeof(TViewModel), presentationBundle);
            var viewModel = (IMvxViewModelResult<TResult>)ViewModelLoader.LoadViewModel(request, null);
            return ShowForResult(request, viewModel, cancellationToken);
        }

        protected virtual async Task<TResult> ShowForResult<TResult>(MvxViewModelRequest request, IMvxViewModelResult<TResult> viewModel, CancellationToken cancellationToken)
        {
            var closed = new TaskCompletionSource<object>();
            viewModel.CloseCompletionSource = closed;
            using (cancellationToken.Register(() => closed.TrySetCanceled()))
            {
                if (!await Show(request, viewModel, cancellationToken).ConfigureAwait(true))
                    return default(TResult);
                try
                {
                    return (TResult)await closed.Task.ConfigureAwait(true);
                }
                catch (OperationCanceledException)
                {
                    return default(TResult);
                }
            }
        }

        public virtual async Task<bool> ChangePresentation(MvxPresentationHint hint, CancellationToken cancellationToken = default(CancellationToken))
        {
            var args = new ChangePresentationEventArgs(hint);
            BeforeChangePresentation?.Invoke(this, args);
            var result = await ViewDispatcher.ChangePresentation(hint).ConfigureAwait(true);
            args.Result = result;
            AfterChangePresentation?.Invoke(this, args);
            return result;
        }

        public virtual async Task<bool> Close(IMvxViewModel viewModel, CancellationToken cancellationToken = default(CancellationToken))
        {
            var args = new MvxNavigateEventArgs(viewModel, NavigationMode.Close, cancellationToken);
            BeforeClose?.Invoke(this, args);
            if (args.Cancel || cancellationToken.IsCancellationRequested)
                return false;
            var closed = await ViewDispatcher.ChangePresentation(new MvxClosePresentationHint(viewModel)).ConfigureAwait(true);
            AfterClose?.Invoke(this, args);
            return closed;
        }

        public virtual async Task<bool> Close<TResult>(IMvxViewModelResult<TResult> viewModel, TResult result, CancellationToken cancellationToken = default(CancellationToken))
        {
            var closeCompletionSource = viewModel.CloseCompletionSource;
            viewModel.CloseCompletionSource = null;
            if (await Close((IMvxViewModel)viewModel, cancellationToken).ConfigureAwait(true))
            {
                closeCompletionSource?.TrySetResult(result);
                return true;
            }
            viewModel.CloseCompletionSource = closeCompletionSource;
            return false;
        }
    }
}
