/*
 * Defines load tasks and a queue that runs them in order as a Unity coroutine, reporting weighted
 * progress. Each task is added with a weight, and the weights sum into totalWeight. Start(mono,
 * ...) picks a MonoBehaviour and runs the coroutine, which first calls Exec on every task so all
 * Load methods start up front. It then waits on each task's operation in turn, calls OnCompelete
 * and OnLoaded, and adds the task's weight to curWeight. Finally it clears the list and weights
 * and fires the completion callback.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Reflection;
using UnityEngine;

namespace Jalledex{

    /// <summary>
    /// 读取任务
    /// </summary>
    public abstract class LoadTask
    {
        /// <summary>
        /// 进度权重
        /// </summary>
        public float weight;
        /// <summary>
        /// 每个任务异步读取完成后，回调。
        /// </summary>
        public Action<LoadTask> OnLoaded;

        /// <summary>
        /// 异步读取
        /// </summary>
        /// <returns></returns>
        protected abstract IEnumerator Load();

        /// <summary>
        /// 开始加载
        /// </summary>
        public void Exec()
        {
            // Load runs at once, and its result is kept. A null result means the queue has nothing
            // to wait for on this task.
            operation = Load();
        }

        /// <summary>
        /// 读取操作函数
        /// </summary>
        /// <value>The operation.</value>
        public IEnumerator operation { get; private set; }

        /// <summary>
        /// 读取进度
        /// </summary>
        /// <value>The progress.</value>
        public virtual float progress
        {
            get
            {
                // A task that cannot measure its progress reports 1, so its whole weight counts as
                // soon as it becomes the current task.
                return 1.0f;
            }
        }

        /// <summary>
        /// Call After loaded
        /// </summary>
        public virtual void OnCompelete() {
        }
    }

    public class ResourceLoadTask : LoadTask
    {

        public string path;
        public Type type = typeof(UnityEngine.Object);
        public object asset;

        protected override IEnumerator Load()
        {
            // An asset that is already loaded is taken directly, and the null return makes the
            // queue skip waiting. OnCompelete then leaves the asset as set here.
            object loaded = AssetManager.TryGetLoadedAsset(path, type);
            if (loaded != null)
            {
                this.asset = loaded;
                return null;
            }
            return AssetManager.LoadResourceAsync(path, type);
        }

        public override void OnCompelete()
        {
            if (this.operation != null)
            {
                // The finished asset is read from the operation treated as a LoadOperation.
                asset = (operation as LoadOperation).Asset;
            }
        }

        public override string ToString()
        {
            return "ResourceLoadTask " + this.path +", "+type;
        }
    }

    /// <summary>
    /// 代理读取
    /// </summary>
    public class ProxyLoadTask : LoadTask{

        public Func<IEnumerator> loadFunc;

        protected override IEnumerator Load()
        {
            // Whatever loadFunc returns becomes the operation, and a null return means nothing is
            // awaited.
            return loadFunc();
        }

        public override string ToString()
        {
            return "ProxyLoadTask " + loadFunc;
        }
    }

    public class OnceLoadTask : LoadTask
    {

        public Action loadFunc;

        protected override IEnumerator Load()
        {
            // The action runs synchronously inside Exec, and the null return means the queue never
            // waits on it.
            loadFunc();
            return null;
        }

        public override string ToString()
        {
            return "OnceLoadTask " + loadFunc;
        }
    }

    /// <summary>
    /// 反射代理读取
    /// </summary>
    public class ReflectionProxyLoadTask : LoadTask
    {
        public string methodName;
        public object owner;
        public  object[] paramters;

        protected override IEnumerator Load()
        {
            // A Type owner means a static method invoked with a null target; any other owner is
            // the instance. The method is found by name only, and a return value that is not an
            // IEnumerator becomes null, so nothing is awaited.
            bool isClass = owner is Type;
            return ((isClass ? ((Type)owner).GetMethod(this.methodName) : owner.GetType().GetMethod(this.methodName)))
                .Invoke(isClass? null : owner, this.paramters) as IEnumerator;
        }
        public override string ToString()
        {
            return "ReflectionProxyLoadTask " + methodName;
        }
    }

    public class SceneLoadTask : LoadTask
    {
        public string path;
        public bool addtive;

        public override float progress
        { get { return (operation as LoadOperation).progress; } }

        protected override IEnumerator Load()
        {
            return AssetManager.LoadLevelAsync(path, addtive);
        }

        public override string ToString()
        {
            return "SceneLoadTask " + path;
        }
    }
    public class LoadQueue
    {
        /// <summary>
        /// 读取任务
        /// </summary>
        protected List<LoadTask> tasks = new List<LoadTask>();
        
        /// <summary>
        /// 循环容器
        /// </summary>
        protected MonoBehaviour context;

        /// <summary>
        /// 当前索引
        /// </summary>
        protected int curIndex;

        /// <summary>
        /// 任务总权重
        /// </summary>
        protected float totalWeight;

        /// <summary>
        /// 当前已读取总权重
        /// </summary>
        protected float curWeight;

        /// <summary>
        /// 读取任务
        /// </summary>
        public List<LoadTask> Tasks { get { return tasks; } }

        /// <summary>
        /// 总进度
        /// </summary>
        public float progress
        {
            get
            {
                float p = 0.0f;

                // With no tasks, before any are added or after Start clears them, totalWeight is 0
                // and progress reads 1.
                if(tasks.Count == 0)
                {
                    p = totalWeight == 0? 1 :curWeight / totalWeight;
                    return p;
                }

                LoadTask task = tasks[ curIndex];
                // Example: weights 1 and 3, current index 1 at progress 0.5 gives (1 + 0.5*3)/4 =
                // 0.625.
                p = ( curWeight + task.progress * task.weight) / totalWeight;

                return p;
            }
        }

        public LoadTask AddTask(float weight, LoadTask task)
        {
            // A null task is ignored and null is returned, so totalWeight is unchanged.
            if (task == null)
                return null;
            tasks.Add(task);
            task.weight = weight;
            totalWeight += weight;
            return task;
        }

        public LoadTask AddMethod(float weight, object owner, string methodName, params object[] paramters)
        {
            return AddTask(weight, new ReflectionProxyLoadTask() { owner = owner, methodName = methodName, paramters = paramters, });
        }

        public LoadTask AddMethod(float weight, object owner, string methodName)
        {
            // Passing null binds as the params array itself, so Invoke receives null arguments.
            return AddMethod(weight, owner, methodName, null );
        }

        public LoadTask AddStaticMethod(float weight, Type owner, string methodName)
        {
            return AddMethod(weight, owner, methodName, null);
        }

        public LoadTask AddScene(float weight, string scenePath, bool addtive)
        {
            return AddTask(weight, new SceneLoadTask() { path = scenePath, addtive = addtive, });
        }

        public LoadTask AddFunc(float weight, Func<IEnumerator> loadFunc)
        {
            return AddTask(weight, new ProxyLoadTask() { loadFunc = loadFunc, });
        }

        public LoadTask AddFunc( Func<IEnumerator> loadFunc)
        {
            return AddFunc(1, loadFunc);
        }

        public LoadTask AddOnceFunc(float weight, Action loadFunc)
        {
            return AddTask(weight, new OnceLoadTask() { loadFunc = loadFunc, });
        }

        public virtual IEnumerator Start(Action OnCompelete){
            try
            {
                //初始化
                for (int i = 0; i < tasks.Count; i++)
                {
                    LoadTask task = tasks[i];
                    try
                    {
                        task.Exec();
                    }
                    catch (Exception e)
                    {
                        Debugger.Error("start task failed! {0}, {1}, {2}. reason:{3}", i, tasks.Count, task, e);
                    }

                }
                curIndex = 0;
                curWeight = 0;
                for (int i = 0; i < tasks.Count; i++)
                {
                    LoadTask task = tasks[i];
                    // curIndex tracks the awaited task so progress can include its partial
                    // progress.
                    curIndex = i;

                    // Yielding the nested coroutine suspends this loop until the task's operation
                    // finishes.
                    if (task.operation != null)
                        yield return context.StartCoroutine (task.operation);

                    task.OnCompelete();
                    if (task.OnLoaded != null)
                        task.OnLoaded(task);

                    // The weight is added only after the task completes, so it is not counted
                    // twice in progress.
                    curWeight += task.weight;
                }
            }
            finally
            {
                // This also runs if a task throws or the coroutine is disposed. The list and its
                // weights are reset for reuse, and the callback fires even on failure.
                if (this.tasks != null)
                    this.tasks.Clear();
                curIndex = 0;
                curWeight = 0;
                totalWeight = 0;
                if (OnCompelete != null)
                    OnCompelete();
            }
        }

        public virtual void Start(MonoBehaviour mono, Action OnCompelete){
            // A null mono falls back to the engine's main behaviour.
            context = mono ?? Singleton<Engine>.Instance.MainBehaviour;

            // An empty queue completes synchronously without starting a coroutine.
            if (tasks.Count == 0)
            {
                if (OnCompelete != null)
                    OnCompelete();
                return;
            }

            context.StartCoroutine (Start(OnCompelete));
        }
    }

}
