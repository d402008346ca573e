/*
 * Declares an empty class with only a public parameterless constructor.
 */
using System;
using System.Xml.Serialization;
using MineRia;
using NormeVex.Collections;

namespace NormeVex.ViewModel
{
	public class Serializable
	{
		public Serializable()
		{

		}
	}
}
