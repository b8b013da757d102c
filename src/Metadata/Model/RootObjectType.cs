using System;

namespace VALRELIO.Runtime.Metadata.Model
{
	/// <summary>
	/// 根元数据类型
	/// </summary>
	public enum RootObjectType
	{
		/// <summary>
		/// 页面元数据
		/// </summary>
		Page = 0x01,
		/// <summary>
		/// 业务组件
		/// </summary>
		BizComp = 0x02,
		/// <summary>
		/// 普通对象
		/// </summary>
		Poco = 0x03,
		/// <summary>
		/// 数据字典
		/// </summary>
		DataDict = 0x04,
		/// <summary>
		/// 分析查询
		/// </summary>
		BizDim = 0x05,
		/// <summary>
		/// 业务表单
		/// </summary>
		BizForm = 0x06,
		/// <summary>
		/// 表单模板
		/// </summary>
		BizFormTemplate = 0x07,
		/// <summary>
		/// 活动图模型
		/// </summary>
		Diagram = 0x08,
		/// <summary>
		/// 分析查询
		/// </summary>
		BIDim = 0x09,
		/// <summary>
		/// 主题域
		/// </summary>
		BITheme = 0x0A,
        /// <summary>
        /// 表单明细模板
        /// </summary>
        BizFormDetailTemplate = 0x0B,
        /// <summary>
        /// 业务数据类型
        /// </summary>
        BizDataType = 0x0C,

		/// <summary>
		/// 数据库实体
		/// </summary>
		Entity = 100,
		/// <summary>
		/// 枚举
		/// </summary>
		Enum = 101,
		/// <summary>
		/// 查询
		/// </summary>
		Query = 102,
		/// <summary>
		/// 服务
		/// </summary>
		Service = 103,
		/// <summary>
		/// 数据库表
		/// </summary>
		Table = 104,
		/// <summary>
		/// 多语言资源
		/// </summary>
		Resource = 105,
		/// <summary>
		/// 命名式 SQL
		/// </summary>
		NamedSql = 106,

		/// <summary>
		/// 数据库关系
		/// </summary>
		Relation = 107,
		/// <summary>
		/// 元数据包
		/// </summary>
		Packages = 108,
	}
}
