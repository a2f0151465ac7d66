// The impersonation context and token are built once, in 058 (ELMLib.Impersonation); SCMLib's code
// names them as before.
global using ImpersonationContext = ELMLib.Impersonation.ImpersonationContext;
global using ImpersonationToken = ELMLib.Impersonation.ImpersonationToken;
