/*
 * Runs callbacks after a delay from a hidden, persistent driver object that the first EnqueueJob
 * creates. The jobs live in static lists and can be cancelled by name. Each frame, Update collects
 * the jobs whose time has come and runs them in list order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TimedJobs : MonoBehaviour
{
    private class Job
    {
        public string name;
        public float time;
        public Action action;
    }

    static TimedJobs instance;
    static List<Job> jobs = new List<Job>();
    static List<Job> dueJobs = new List<Job>();

    public static void EnqueueJob(string name, float delay, Action job)
    {
        if (job == null)
            return;

        if (instance == null)
        {
            var driver = new GameObject("TimedJobs");
            driver.hideFlags = HideFlags.HideAndDontSave;
            DontDestroyOnLoad(driver);
            instance = driver.AddComponent<TimedJobs>();
        }

        var newJob = new Job();
        newJob.name = name;
        // Negative delays count as zero.
        newJob.time = Time.time + Mathf.Max(delay, 0f);
        newJob.action = job;
        jobs.Add(newJob);
    }

    public static void TerminateJobs(string name)
    {
        // Removes every pending job with that name.
        jobs.RemoveAll(job => job.name == name);
    }

    void Update()
    {
        float now = Time.time;

        // Due jobs are copied first, so callbacks that enqueue or terminate jobs don't change the
        // list being scanned; newly added jobs wait for a later frame.
        dueJobs.Clear();
        for (int i = 0; i < jobs.Count; i++)
        {
            if (jobs[i].time <= now)
                dueJobs.Add(jobs[i]);
        }

        for (int i = 0; i < dueJobs.Count; i++)
        {
            var job = dueJobs[i];

            // a job run before this one may have terminated it
            if (!jobs.Remove(job))
                continue;

            job.action();
        }
        dueJobs.Clear();
    }

    void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
            jobs.Clear();
        }
    }
}
