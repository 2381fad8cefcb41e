// Stand-in for Android.App (Mono.Android): the activity attribute and the activity lifecycle that
// Android's activity manager drives. Perform* are the calls the host program makes in the
// system's place; Started reports each activity the app starts.
using System;
using Android.Content;
using Android.OS;
using Android.Views;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Theme { get; set; }
        public string Icon { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
    }

    public class Activity : Context
    {
        public static event Action<Activity> Started;
        public static event Action<Activity> Finished;

        public Window Window { get; } = new Window();
        public bool IsFinishing { get; private set; }

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnRestart() { }
        public virtual void OnBackPressed() => Finish();

        /// <summary>Creates the activity, runs OnCreate, OnStart and OnResume, as Android does on a start.</summary>
        public static Activity Launch(Type activityType, Bundle bundle = null)
        {
            var activity = (Activity)System.Activator.CreateInstance(activityType);
            activity.OnCreate(bundle);
            Started?.Invoke(activity);
            activity.OnStart();
            activity.OnResume();
            return activity;
        }

        public void StartActivity(Type type)
        {
            Looper.MainLooper.Post(() =>
            {
                Launch(type);
                var attribute = (ActivityAttribute)Attribute.GetCustomAttribute(GetType(), typeof(ActivityAttribute));
                if (attribute != null && attribute.NoHistory)
                {
                    Finish();
                }
            });
        }

        /// <summary>Home button: the activity goes to the background (OnPause, OnStop).</summary>
        public void PerformStop()
        {
            OnPause();
            OnStop();
        }

        /// <summary>Back to the foreground (OnRestart, OnStart, OnResume).</summary>
        public void PerformRestart()
        {
            OnRestart();
            OnStart();
            OnResume();
        }

        public void Finish()
        {
            if (IsFinishing) return;
            IsFinishing = true;
            Finished?.Invoke(this);
        }

        /// <summary>Finishes this activity and the ones below it in its task.</summary>
        public void FinishAffinity() => Finish();
    }
}
