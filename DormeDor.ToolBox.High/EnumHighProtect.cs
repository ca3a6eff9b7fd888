/*
 * Names positions in the advanced-protection status array: 0 is the master switch and 1 to 8 are
 * sub-protections, with value k mapping to HighProtectListMenu entry k-1, so eSQLInjectProtect (3)
 * is entry 2.
 */
namespace DormeDor.ToolBox.High
{
    /// <summary>
    /// 描述：启用高级防护配置值，暂用于处理读取序号
    /// </summary>
    public enum EnumHighProtect
    {
        eAdvProtectStatus,                          //启用高级防护

        eWebShellAutoDel = 1,                       //自动删除不停产生的WebShell文件

        eUnknownWebShellProtect,                    //拦截未知WebShell

        eSQLInjectProtect,                          //SQL注入

        eFileUploadProtect,                         //文件上传

        eStruts2Protect,                            //Struts2漏洞
      
        eUnserializeProtect,                        //反序列化漏洞

        eAnyFileReadProtect,                        //任意文件读取

        eCommandExecProtect,                         //命令执行
    }
}
