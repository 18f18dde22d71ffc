/*
 * Contracts for self-binding controls: BindTo receives a data source, while GetObject in the
 * duplex variants fills and returns a model from the control.
 */
namespace BindExtenderWebControl
{
    /// <summary>
    /// 数据绑定接口
    /// </summary>
    public interface IDataBoundable
    {
        void BindTo(object dataSource);
    }

    /// <summary>
    /// 数据双向绑定接口
    /// </summary>
    public interface IDuplexDataBoundable : IDataBoundable
    {
        object GetObject(object model);
    }

    /// <summary>
    /// 数据双向绑定接口
    /// </summary>
    public interface IDuplexDataBoundable<C> : IDataBoundable where C : class, new()
    {
        C GetObject(C entity);
    }
}
