/*
 * Base view model for the pages. Its commands, bound in the page views, forward to the shared
 * progress view model to start the uninstall, move between pages, or shut the application down.
 */
using CamoryUI;
using System.Windows.Input;

namespace Uninstall.ViewModels
{
    public class UninstallPageVm : UIVm
    {
        public ICommand UninstallCommand => EnsureCommand(Uninstall);

        public ICommand NextCommand => EnsureCommand(Next);
        public ICommand PreviousCommand => EnsureCommand(Previous);
        public ICommand DonotUninstallCommand => EnsureCommand(DonotUninstall);
        public ICommand CompleteCommand => EnsureCommand(Complete);

        public virtual void Uninstall()
        {
            UninstallProgressVm.Instance.Uninstall();
        }

        public virtual void Next()
        {
            UninstallProgressVm.Instance.NextPage();
        }
        public virtual void Previous()
        {
            UninstallProgressVm.Instance.PreviousPage();
        }
        /// <summary>
        /// Declining and finishing both just shut the application down; derived page view models
        /// can override any of these actions.
        /// </summary>
        public virtual void DonotUninstall()
        {
            UninstallProgressVm.Instance.Exit();
        }

        public virtual void Complete()
        {
            UninstallProgressVm.Instance.Exit();
        }
    }
 
 }
