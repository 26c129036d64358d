// Stand-in for ABP's auto API controllers: every class named *AppService is a controller.
using System.Reflection;
using Microsoft.AspNetCore.Mvc.ApplicationModels;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace Volo.Abp.AspNetCore.Mvc;

public class AutoApi : ControllerFeatureProvider, IApplicationModelConvention
{
    /// <summary>
    /// Skips the public, non-abstract and non-generic checks that MVC's base IsController applies.
    /// </summary>
    protected override bool IsController(TypeInfo typeInfo) => typeInfo.IsClass && typeInfo.Name.EndsWith("AppService");

    public void Apply(ApplicationModel application)
    {
        foreach (var action in application.Controllers.SelectMany(c => c.Actions).Where(a => !a.ActionName.StartsWith("Get")))
        foreach (var parameter in action.Parameters.Where(p => p.ParameterType.IsClass && p.ParameterType != typeof(string)))
            parameter.BindingInfo = new() { BindingSource = BindingSource.Body };
    }
}
