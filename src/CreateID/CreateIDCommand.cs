/*
 * Revit external command that gives model elements a 32-character hex value in a text instance
 * parameter named "唯一标识". It points the shared parameter file at SharedParameterFiles.txt beside
 * the add-in, then collects elements of several classes inside one manual transaction. An element
 * that already has the parameter is filled only when the parameter is writable and empty. A
 * model-category element without it first gets the shared parameter bound to its category by
 * CreateSharedParam, if the category allows bound parameters. CreateSharedParam relies on _doc,
 * which Execute sets beforehand.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.Attributes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using IXRONO.Core;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Structure;

namespace IXRONO.CreateID
{
    [Transaction(TransactionMode.Manual)]
    class CreateIDCommand: IExternalCommand
    {

        /// <summary>
        /// Set by Execute before any call to CreateSharedParam, which reads the Application and
        /// ParameterBindings from it.
        /// </summary>
        private Document _doc;

        public Autodesk.Revit.UI.Result Execute(Autodesk.Revit.UI.ExternalCommandData commandData, ref string message, Autodesk.Revit.DB.ElementSet elements)
        {
            UIDocument uidoc = commandData.Application.ActiveUIDocument;
            // With no open document there is nothing to tag, so the command ends without changes.
            if (uidoc == null)
            {
                return Result.Succeeded;
            }
            Document doc = uidoc.Document;
            _doc = doc;
            string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\SharedParameterFiles.txt";
            // The filename must be set before CreateSharedParam calls OpenSharedParameterFile,
            // which opens the file named here.
            _doc.Application.SharedParametersFilename = path;
            if (!File.Exists(path))
            {
                // If the file is missing, an empty file is created so the open has a file to read.
                // Existing content is never overwritten.
                FileStream fs1 = new FileStream(path, FileMode.Create, FileAccess.ReadWrite);
                fs1.Close();
            }
            // Binding parameters and setting values both change the document, which Revit allows
            // only inside a started transaction. This single transaction covers every element and
            // is committed once at the end.
            Transaction trans = new Transaction(doc, "CreatSharedParams");

            trans.Start();
            //创建过滤器
            ElementClassFilter familyInstanceFilter = new ElementClassFilter(typeof(FamilyInstance));
            ElementClassFilter hostObjectFilter = new ElementClassFilter(typeof(HostObject));
            ElementClassFilter topographyFilter = new ElementClassFilter(typeof(TopographySurface));
            ElementClassFilter railingFilter = new ElementClassFilter(typeof(Railing));
            ElementClassFilter topRailFilter = new ElementClassFilter(typeof(TopRail));
            ElementClassFilter analyticalModelFilter = new ElementClassFilter(typeof(AnalyticalModel));
            ElementClassFilter analyticalColumnFilter = new ElementClassFilter(typeof(AnalyticalModelColumn));
            ElementClassFilter stairsFilter = new ElementClassFilter(typeof(Stairs));
            ElementClassFilter stairsLandingFilter = new ElementClassFilter(typeof(StairsLanding));
            ElementClassFilter stairsRunFilter = new ElementClassFilter(typeof(StairsRun));

            ElementClassFilter modelTextFilter = new ElementClassFilter(typeof(ModelText));

            IList<ElementFilter> fts = new List<ElementFilter>();
            fts.Add(familyInstanceFilter);
            fts.Add(hostObjectFilter);
            fts.Add(topographyFilter);
            fts.Add(railingFilter);
            fts.Add(topRailFilter);
            fts.Add(analyticalModelFilter);
            fts.Add(analyticalColumnFilter);
            fts.Add(stairsFilter);
            fts.Add(stairsLandingFilter);
            fts.Add(stairsRunFilter);
            fts.Add(modelTextFilter);


            // An element passes the OR filter if it matches any one of the listed classes.
            LogicalOrFilter lOrFilter = new LogicalOrFilter(fts);

            FilteredElementCollector col = new FilteredElementCollector(doc);
            col.WherePasses(lOrFilter);

            col.ToElements();
          
            foreach (Element e in col.ToElements())
            {
                // GetParameters returns every parameter with that name; only the first is used.
                IList<Autodesk.Revit.DB.Parameter> ps = e.GetParameters("唯一标识");
                if(ps.Count>0)
                {
                    Parameter p = ps[0];
                    try
                    {
                        if (e.LookupParameter(p.Definition.Name) != null)
                        {
                            if (e.LookupParameter(p.Definition.Name).IsReadOnly == false)
                            {
                                // Only null or empty values are replaced, so running the command
                                // again keeps existing IDs. Guid.NewGuid().ToString() has 36
                                // characters, and removing the four hyphens leaves 32 hex digits.
                                if (String.IsNullOrEmpty(p.AsString()))
                                {
                                    e.LookupParameter(p.Definition.Name).Set(Guid.NewGuid().ToString().Replace("-", ""));
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure on one element shows its exception and moves to the next
                        // element. The transaction still commits the values already set.
                        TaskDialog.Show("设置参数值错误", ex.ToString());
                        continue;
                    }

                }
                else
                {
                    // Non-model categories, such as annotations, are skipped and get no parameter.
                    if (e.Category.CategoryType == CategoryType.Model)
                    {
                        if (e.Category.AllowsBoundParameters)
                        {
                            // After the first element of a category triggers this binding, later
                            // elements of that category already report the parameter and take the
                            // first branch.
                            CreateSharedParam("唯一标识", ParameterType.Text, true, BuiltInParameterGroup.PG_DATA, e.Category);
                            // The element is queried again because the new binding adds the
                            // parameter to it. If it is still absent, the element is left
                            // unchanged.
                            IList<Autodesk.Revit.DB.Parameter> psr = e.GetParameters("唯一标识");
                            if (psr.Count > 0)
                            {
                                Parameter p = psr[0];
                                try
                                {
                                    if (e.LookupParameter(p.Definition.Name) != null)
                                    {
                                        if (e.LookupParameter(p.Definition.Name).IsReadOnly == false)
                                        {
                                            if (String.IsNullOrEmpty(p.AsString()))
                                            {
                                                e.LookupParameter(p.Definition.Name).Set(Guid.NewGuid().ToString().Replace("-", ""));
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    TaskDialog.Show("设置参数值错误", ex.ToString());
                                    continue;
                                }

                            }
                        }
                        
                    }
                    
                }

             
            }

            trans.Commit();

            return Result.Succeeded;
        }


        /// <summary>
        /// 创建共享参数
        /// </summary>
        /// <param name="parameterName">参数名</param>
        /// <param name="parameterType">参数类型</param>
        /// <param name="canModify">参数实例能否修改ui.</param>
        /// <param name="parameterGroup">参数分组方式</param>
        /// <param name="category">绑定到的类别.</param>
        /// <returns></returns>
        public bool CreateSharedParam(string parameterName, ParameterType parameterType,
            bool canModify, BuiltInParameterGroup parameterGroup, Category category)
        {
            try
            {
                // Throws if called before Execute has set _doc.
                Autodesk.Revit.ApplicationServices.Application app = _doc.Application;
                //打开txt文件参数组
                DefinitionFile definitionFile = app.OpenSharedParameterFile();
                //设置组参数
                DefinitionGroup definitionGroup;
                try
                {
                    //标题为groupName的定义组如果之前已经存在，返回值非空，we可应用之（在不关闭txt的情况下，在groups下是找不到刚新创建的定义组的）
                    definitionGroup = definitionFile.Groups["常规"];

                    if (definitionGroup == null)
                    {
                        definitionGroup = definitionFile.Groups.Create("常规");
                    }
                }
                catch (Exception)
                {
                    definitionGroup = definitionFile.Groups.Create("常规");
                }

                if (definitionGroup != null)
                {
                    //创建参数
                    #region 具体设置参数
                    ExternalDefinitionCreationOptions CreationOptions = new ExternalDefinitionCreationOptions(parameterName, parameterType);

                    // A fixed GUID gives the definition the same shared-parameter identity on
                    // every run, even when the definitions file is new.
                    CreationOptions.GUID = Guid.Parse("5d16cdf1-62b3-4b52-a110-f14833404d35"); //方便调用定义参数.

                    //设置参数的实例是否可修改(实例可以理解为一般性质dropin参数和实例型变量参数的区别
                    CreationOptions.UserModifiable = canModify;
                    #endregion
                    //在Definitions中检索同名的定义参数，为空时创建一个新定义参数
                    Definition definition;//定义参数
                    try
                    {
                        // The definition is looked up by name first, so reruns reuse it instead of
                        // adding a second definition with the same name.
                        definition = definitionGroup.Definitions[CreationOptions.Name];
                        if (definition == null)
                        {
                            definition = definitionGroup.Definitions.Create(CreationOptions);
                        }
                    }
                    catch (Exception)
                    {
                        definition = definitionGroup.Definitions.Create(CreationOptions);
                    }


                    // The `as` cast yields null when no binding exists or when the existing
                    // binding is a type binding. Both cases fall to creating a new instance
                    // binding.
                    InstanceBinding instanceBinding = _doc.ParameterBindings[definition] as InstanceBinding;

                    if (instanceBinding != null)
                    {
                        //参数绑定
                        if (!instanceBinding.Categories.Contains(category)) instanceBinding.Categories.Insert(category);
                        // Editing the Categories set alone does not update the document. ReInsert
                        // stores the changed binding back into the document's binding map.
                        _doc.ParameterBindings.ReInsert(definition, instanceBinding);
                    }
                    else
                    {
                        //创建类别组集合.
                        CategorySet cateSet = app.Create.NewCategorySet();

                        //在类别组集合中插入目标类别.
                        cateSet.Insert(category);

                        //创建实例参数
                        instanceBinding = app.Create.NewInstanceBinding(cateSet);

                        //参数绑定
                        _doc.ParameterBindings.Insert(definition, instanceBinding, parameterGroup);
                    }
                }
                return true;
            }
            catch (Exception)
            {
                TaskDialog.Show("创建参数时出错：", "name:" + parameterName + "\r\n" + "id:");
                // The exception is rethrown after the dialog. Execute does not catch it around
                // this call.
                throw;
            }


        }

    }
}
