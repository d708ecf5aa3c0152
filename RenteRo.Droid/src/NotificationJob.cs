/*
 * Schedules a persisted periodic job that starts a notification poll every 15 minutes when any
 * network is available. A small extension builds the JobInfo.Builder for a given JobService type.
 */
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.App.Job;
using Android.Content;
using Android.Widget;

namespace RenteRo.Droid
{
    public static class JobSchedulerHelpers
    {
        /// <summary>
        /// Wraps T's Java class in a ComponentName so the scheduler can start that service by job
        /// id.
        /// </summary>
        public static JobInfo.Builder CreateJobBuilderUsingJobId<T>(this Context context, int jobId) where T : JobService
        {
            var javaClass = Java.Lang.Class.FromType(typeof(T));
            var serviceComponent = new ComponentName(context, javaClass);

            return new JobInfo.Builder(jobId, serviceComponent);
        }
    }

    [Service(Permission = "android.permission.BIND_JOB_SERVICE")]
    public class NotificationJob : JobService
    {
        public NotificationJob() {}

        public static void Init()
        {
            var manager = (JobScheduler)Application.Context.GetSystemService("jobscheduler");
            // If job id 1 is already pending, the existing schedule is kept.
            if (manager.AllPendingJobs.FirstOrDefault(x => x.Id == 1) != null) return;
            var builder = Application.Context.CreateJobBuilderUsingJobId<NotificationJob>(1);
            builder.SetPersisted(true);
            builder.SetRequiredNetworkType(NetworkType.Any);
            // 15 * 60 * 1000 = 900000 ms, which is Android's minimum periodic interval.
            builder.SetPeriodic(15 * 60 * 1000);
            var jobInfo = builder.Build();
            manager.Schedule(jobInfo);
        }

        public override bool OnStartJob(JobParameters jobParams)
        {
            // Returning true tells the scheduler the work continues on another thread. Because the
            // poll is async void, JobFinished runs once the request starts, not when it completes.
            Task.Run(() => { new NotificationHandler(); JobFinished(jobParams, false); });
            return true;
        }

        /// <summary>
        /// Returning true asks the scheduler to retry the job if it is stopped early.
        /// </summary>
        public override bool OnStopJob(JobParameters jobParams) => true;
    }
}
