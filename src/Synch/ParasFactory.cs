using System.ComponentModel;
using Autodesk.Revit.DB;

namespace IXRONO.Synch
{
    public class Para
    {
        public string ParaName { get; set; }
        public string Value { get; set; }
    }

    public class SortableBindingList<T> : BindingList<T>
    {
    }

    /// <summary>
    /// 构件的参数列表：先实例参数，再类型参数
    /// </summary>
    public class ParasFactory
    {
        private Element m_element;

        public ParasFactory(Element element)
        {
            m_element = element;
        }

        public SortableBindingList<Para> CreateParas()
        {
            SortableBindingList<Para> list = new SortableBindingList<Para>();
            AddParas(m_element, list);
            AddParas(m_element.Document.GetElement(m_element.GetTypeId()), list);
            return list;
        }

        private static void AddParas(Element element, SortableBindingList<Para> list)
        {
            if (element == null)
            {
                return;
            }
            foreach (Parameter param in element.Parameters)
            {
                if (param.Definition == null)
                {
                    continue;
                }
                Para para = new Para();
                para.ParaName = param.Definition.Name;
                para.Value = param.StorageType == StorageType.String ? param.AsString() : param.AsValueString();
                list.Add(para);
            }
        }
    }
}
