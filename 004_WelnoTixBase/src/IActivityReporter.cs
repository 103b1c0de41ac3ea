/*
 * Progress contract for a long-running action: sizes, rate and time remaining are preformatted
 * strings, PercentComplete a double, changes raised through PropertyChanged, and ActionComplete
 * hands back the reporter itself.
 */
using System;
using System.ComponentModel;

namespace WelnoTix.Base
{
    public interface IActivityReporter : INotifyPropertyChanged
    {
        string ObjectName { get; }

        string ObjectType { get; }

        string ObjectDomain { get; }

        string ActionVerb { get; }

        string TotalActionSize { get; }

        string ActionCompletedSize { get; }

        string SizeUnits { get; }

        double PercentComplete { get; }

        string ProgressRate { get; }

        string EstTimeToComplete { get; }

        void CancelAction();

        event Action<IActivityReporter> ActionComplete;
    }
}
