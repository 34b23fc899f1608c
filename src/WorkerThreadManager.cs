/*
 * Caps the .NET thread pool from a parameter when constructed and logs the resulting limits. It
 * also queues actions on the pool, logging any exception they throw.
 */
using System;
using System.Threading;
using UnityEngine;

public class WorkerThreadManager {

    public WorkerThreadManager(){
        int workerThreads;
        int completionPortThreads;
        int maxThreads = Parameters.values.maxThreads;
        Debug.Log("Parameters.values.maxThreads = " + maxThreads);

        // SetMaxThreads changes nothing when the value is below the pool's minimum, so the logged
        // maximum is the limit actually in effect.
        ThreadPool.SetMaxThreads(maxThreads, maxThreads);
        ThreadPool.GetMaxThreads(out workerThreads, out completionPortThreads);
        Debug.Log("ThreadPool.GetMaxThreads() = " + workerThreads);
        ThreadPool.GetMinThreads(out workerThreads, out completionPortThreads);
        Debug.Log("ThreadPool.GetMinThreads() = " + workerThreads);
    }

    public void AddUnmanagedJob(Action job){
        ThreadPool.QueueUserWorkItem(new WaitCallback((object o) => { 
            try {
                job();
            } catch (Exception e) {
                Debug.LogException(e);
            }
        }));
    }

}
