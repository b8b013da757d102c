namespace VALRELIO.Runtime.Common
{
    /// <summary>
    /// 应用程序宿主信息
    /// </summary>
    public static class VALRELIOApplicationManager
    {
        /// <summary>
        /// 是否由 ASP.NET 承载
        /// </summary>
        public static bool IsWebHost
        {
            get { return System.Web.Hosting.HostingEnvironment.IsHosted; }
        }
    }
}
