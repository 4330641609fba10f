/// <summary>
/// Pairs a Pet with an image string given at construction.
/// </summary>
public class PetItem  
{
	public Pet m_Pet;
	private string m_Img;

	public PetItem( Pet aPet, string img )
	{
		m_Pet = aPet;
		m_Img = img;
	}
}
