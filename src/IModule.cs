namespace Jalledex
{
    /// <summary>
    /// Initialize runs after the modules this one depends on are set up, and Final runs after the
    /// modules that depend on it are torn down. The order is reversed between startup and shutdown.
    /// </summary>
    public interface IModule
    {
        /// <summary>
        /// 初始化模块,此时模块依赖的基础模块已构建
        /// </summary>
        /// <param name="context"></param>
        void Initialize(Engine context);

        /// <summary>
        /// 析构模块,此时依赖自己的应用模块已析构完毕
        /// </summary>
        /// <param name="context"></param>
        void Final(Engine context);
    }
}
