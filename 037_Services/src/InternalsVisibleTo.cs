using System.Runtime.CompilerServices;

// The typed factories (IExaminingBuilderFactory, IForestFactory) are internal; Castle's proxies
// implement them from their own dynamic assembly.
[assembly: InternalsVisibleTo("DynamicProxyGenAssembly2")]
[assembly: InternalsVisibleTo("Security.Tests")]
