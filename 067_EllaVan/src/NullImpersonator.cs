using EllaVan.CommonHelper;

internal sealed class NullImpersonator : IImpersonator
{
	public void Impersonate()
	{
		//nothing to do
	}

	public void Undo()
	{
		//nothing to do
	}
}
