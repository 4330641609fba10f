/*
 * Holds social-link panel text per language, with three buttons of image, header, description and
 * link.
 */
using System;

[Serializable]
public class GSSocialLinks : GSStaticData<GSSocialLinks>
{
	public string lang, title, description,
	buttonImage01, buttonHeader01, buttonDescription01, buttonLink01,
	buttonImage02, buttonHeader02, buttonDescription02, buttonLink02,
	buttonImage03, buttonHeader03, buttonDescription03, buttonLink03;
}
