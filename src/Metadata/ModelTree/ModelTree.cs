using VALRELIO.Runtime.Metadata.Engine;
using VALRELIO.Runtime.Metadata.Model;

namespace VALRELIO.Runtime.Metadata.ModelTree
{
    /// <summary>
    /// A tree is identified by ModelTreeId. Nodes holds its top-level nodes, and deeper levels are
    /// reached through Children.
    /// </summary>
    public interface IModelTree
    {
        string ModelTreeId { get; }
        IModelTreeNode[] Nodes { get; }
    }

    /// <summary>
    /// 元数据框架树节点
    /// </summary>
    public interface IModelTreeNode
    {
        /// <summary>
        /// The display name is multilingual, separate from the plain Name and FullName strings
        /// below.
        /// </summary>
        IMultilingualField Alias { get; }
        /// <summary>
        /// 父节点
        /// </summary>
        IModelTreeNode Parent { get; }
        /// <summary>
        /// 节点列表
        /// </summary>
        IModelTreeNode[] Children { get; }

        /// <summary>
        /// 是否包含孩子
        /// </summary>
        bool HasChildren { get; }

        /// <summary>
        ///  层级深度
        /// </summary>
        NodeLevel LevelType { get; }

        /// <summary>
        /// 层级类型，值插入框架元素后，层级关系从0进行重述
        /// </summary>
        int Level { get; }

        /// <summary>
        /// 节点名称
        /// </summary>
        string Name { get; }
        /// <summary>
        /// 节点完整名称
        /// </summary>
        string FullName { get; }

        /// <summary>
        /// 节点类型
        /// </summary>
        string NodeType { get; }
        /// <summary>
        /// 扩展数据
        /// </summary>
        IExtendDataList ExtData { get; }
    }

    /// <summary>
    /// Numbering starts at 1 with no zero member, so default(NodeLevel) is not one of the named
    /// levels. Set LevelType explicitly.
    /// </summary>
    public enum NodeLevel
    {
        /// <summary>
        /// 一级，包节点
        /// </summary>
        Package = 1,
        /// <summary>
        /// 二级，RootMetadata
        /// </summary>
        RootMetada = 2,
        /// <summary>
        /// 包含的所有属性
        /// </summary>
        Property = 3
    }


    /// <summary>
    /// 元数据树形节点管理
    /// </summary>
    public interface IModelTreeManager
    {
        /// <summary>
        /// recursiveLevel defaults to 1 when omitted. The tree is selected by treeId, matched
        /// against IModelTree.ModelTreeId, and parentFullName names the node whose children are
        /// requested.
        /// </summary>
        IModelTreeNode[] GetTreeNode(string treeId, string parentFullName, int recursiveLevel = 1);
    }
}
