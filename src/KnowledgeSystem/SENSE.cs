/*
 * Three senses numbered 0 to 2, with INVALID after them as 3.
 */
namespace KnowledgeSystem
{
	public enum SENSE
	{
		TOUCH = 0,
		VISION,
		HEARING,

		INVALID,
	}
}
