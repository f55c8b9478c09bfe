/*
 * The contract a signing plugin implements. It has identity and display members, document members
 * for loading, counting seals, saving and reading one seal's details by zero-based index, and LO_
 * members for login and text signing.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ICA
{
    public interface ICAInterface
    {
        string Id { get; }
        string Name { get; }
        string Version { get; }
        //保存文件的扩展名，带点
        string Extension { get; }
        Image Icon { get; }
        //支持登录及文本签名
        bool SupportLO { get; }
        Control Panel { get; }

        void Init();
        bool LoadDoc(string filePath);
        int GetSealCount();
        bool Save(string filePath);
        Dictionary<string, string> GetSignInfo(int index);
        string GetSignList();

        void LO_Init();
        string LO_Sign(string data);
        string LO_GetCertData();
        Dictionary<string, string> LO_GetSignInfo();
    }
}
