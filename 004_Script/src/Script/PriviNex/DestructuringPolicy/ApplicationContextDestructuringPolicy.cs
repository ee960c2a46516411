using System.Linq;
using Script.Services.ApplicationContextService;
using Script.Supports.Serilog;
using Serilog.Events;

namespace Script.PriviNex.DestructuringPolicy
{
    /// <summary>
    /// Logs an application context as its state and its loaded model's context, each with the
    /// public properties of its actual type.
    /// </summary>
    public class ApplicationContextDestructuringPolicy : CustomDestructuringPolicy<ApplicationContext>
    {
        protected override void Destructure(ApplicationContext input, out LogEventPropertyValue result)
        {
            result = new StructureValue(new[]
            {
                new LogEventProperty(nameof(ApplicationContext.ApplicationState), ToStructure(input.ApplicationState)),
                new LogEventProperty(nameof(ApplicationContext.LoadedModelContext), ToStructure(input.LoadedModelContext)),
            });
        }

        private static LogEventPropertyValue ToStructure(object value)
        {
            if (value == null)
                return new ScalarValue(null);
            return new StructureValue(value.GetType().GetProperties()
                .Select(p => new LogEventProperty(p.Name, new ScalarValue(p.GetValue(value)))));
        }
    }
}
