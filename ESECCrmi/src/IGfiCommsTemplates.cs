/*
 * Declares a cursor over templates: Move methods return bool, and the Get and Set methods name no
 * template, so they rely on a template chosen by an earlier Move call.
 */
namespace ESECCrmi
{
    /// <summary>
    /// Interface to the template settings
    /// </summary>
    public interface IGfiCommsTemplates
    {
        bool MoveFirstTemplate();
        bool MoveNextTemplate();
        bool MoveToTemplateByName(string templateName);
        void SetTemplateAttribute(string attribute, string val);
        string GetTemplateAttribute(string attribute);

        void SetTemplateProperty(string property, string val);
        string GetTemplateProperty(string property);
    }
}
