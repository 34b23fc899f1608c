/*
 * Runs work off the main flow and lets coroutines poll for the results. Job runs a Func on the
 * .NET thread pool, and JobSet starts, awaits and collects a list of them. CoroutineJob runs a
 * coroutine on the Backbone singleton and reports back through two callbacks, and CoroutineJobSet
 * batches those the same way. Completion is signalled only through the public complete and failed
 * flags, which the wait coroutines poll once per frame. The expected order is to Add every job,
 * start the set, wait, then read the results.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

public class Job<T>{

    public T result;
    public bool complete;
    public bool failed;

    internal Func<T> function;

    public static Job<T> Create(Func<T> function){
        return new Job<T>{ function = function };
    }

    public void DoOnThreadPool(){
        ThreadPool.QueueUserWorkItem(new WaitCallback(DoWork));
    }

    private void DoWork(object o){
        try{
            result = function();
            complete = true;
        } catch (Exception e){
            // On an exception, result keeps its default value and only failed is set. The
            // exception is logged rather than escaping the pool thread.
            failed = true;
            Debug.LogException(e);
        }
    }

}

public class JobSet<T>{

    public List<Job<T>> jobs = new List<Job<T>>();
    /// <summary>
    /// Index of the next job GetNextResult hands out, and only GetNextResult advances it.
    /// </summary>
    private int onJob = 0;

    public void Add(Job<T> job){
        jobs.Add(job);
    }

    internal void DoJobsOnThreadPool(){
        foreach(Job<T> job in jobs){
            job.DoOnThreadPool();
        }
    }

    /* Useful for stopping lags that appear with previous functions.
     */
    internal IEnumerator DoJobsOnThreadPoolSlow(int ticksBetween){
        // Queues one job, then waits ticksBetween frames before queuing the next. With 4 jobs and
        // ticksBetween 2 it yields 8 times in all, including after the last job.
        foreach(Job<T> job in jobs){
            job.DoOnThreadPool();
            for(int i = 0; i < ticksBetween; i++){
                yield return null;
            }
        }
    }

    public IEnumerator WaitUntilFinished(){
        // Yields once at the first job still running, then rescans from the start on the next
        // frame. It ends when a full pass finds every job complete or failed, so an empty list
        // ends at once.
        while(true){
            bool waited = false;
            foreach(Job<T> j in jobs){
                if(j.complete || j.failed){
                    continue;
                }
                yield return null;
                waited = true;
                break;
            }
            if(!waited){
                yield break;
            }
        }
    }

    public IEnumerator WaitUntilNextResult(){
        // Waits only on the job at onJob. Pair it with GetNextResult, which reads that same job
        // and then moves on.
        Job<T> job = jobs[onJob];
        while(!job.failed && !job.complete){
            yield return null;
        }
    }

    public T GetNextResult(){
        // Call only while HasResults is true, because past the end the list indexer throws. A
        // failed job gives default(T).
        Job<T> completedJob = jobs[onJob++];
        T result;
        if(completedJob.failed){
            result = default(T);
        } else{
            result = completedJob.result;
        }
        //Sometimes, garbage collection won't occur and these will accumulate. Important, but not sure why
        //it does not always occur.
        completedJob.result = default(T);
        return result;
    }

    /// <summary>
    /// Failed jobs are left out, so the list can be shorter than jobs and its indexes need not line
    /// up with them. Call this after WaitUntilFinished, because jobs still running are not skipped.
    /// </summary>
    public List<T> GetResults(){
        List<T> results = new List<T>();
        foreach(Job<T> j in jobs){
            if(j.failed){
                continue;
            }
            results.Add(j.result);
        }
        return results;
    }

    internal bool HasResults(){
        return onJob < jobs.Count;
    }
}


public class CoroutineJob<T>{

    public T result;
    public bool complete;
    public bool failed;

    /// <summary>
    /// Gets the success callback, the failure callback and input. WaitUntilFinished keeps waiting
    /// until the returned IEnumerator calls one of the two callbacks.
    /// </summary>
    private Func<Action<T>, Action<Exception>, object, IEnumerator> function;
    private Action<Exception> onException;
    private object input;

    public static CoroutineJob<T> Create(Func<Action<T>, Action<Exception>, object, IEnumerator> function, 
        Action<Exception> onException, object input){
        return new CoroutineJob<T> { function = function, onException = onException, input = input };
    }

    public void StartOnCoroutine(){
        // Runs on the Backbone singleton's MonoBehaviour, not on the caller.
        SingletonPrefab<Backbone>.instance.StartCoroutine(function(FinishedWithResult, Failed, input));
    }

    private void FinishedWithResult(T result){
        this.result = result;
        complete = true;
    }

    private void Failed(Exception e){
        failed = true;
        onException(e);
    }

}

public class CoroutineJobSet<T>{

    public List<CoroutineJob<T>> jobs = new List<CoroutineJob<T>>();
    public int yieldEveryX = 3;
    private int onJob = 0;

    public void Add(CoroutineJob<T> job){
        jobs.Add(job);
    }

    internal IEnumerator DoJobsOnSeparateCoroutines(){
        int counter = 0;
        foreach(CoroutineJob<T> job in jobs){
            job.StartOnCoroutine();
            counter++;
            // Starts yieldEveryX jobs per frame. With 7 jobs and the default of 3 it starts 3,
            // yields, starts 3, yields, then starts 1.
            if(counter >= yieldEveryX){
                yield return null;
                counter = 0;
            }
        }
    }

    /// <summary>
    /// Uses the same polling as JobSet.WaitUntilFinished: it yields at the first unfinished job,
    /// rescans, and stops once all jobs are complete or failed.
    /// </summary>
    public IEnumerator WaitUntilFinished(){
        while(true){
            bool waited = false;
            foreach(CoroutineJob<T> j in jobs){
                if(j.complete || j.failed){
                    continue;
                }
                yield return null;
                waited = true;
                break;
            }
            if(!waited){
                yield break;
            }
        }
    }

    public List<T> GetResults(){
        List<T> results = new List<T>();
        foreach(CoroutineJob<T> j in jobs){
            if(j.failed){
                continue;
            }
            results.Add(j.result);
        }
        return results;
    }
}
