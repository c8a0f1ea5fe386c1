using System;

namespace TalviTo.IO
{
	/// <summary>
	/// XY class, used for sorting 
	/// </summary>
	public class NanoXY : ICloneable
	{

		#region Programmer Defined Members

		protected double m_X;
		protected double m_Y;
		
		/// <summary>
		/// XY initializer
		/// </summary>
		public NanoXY()
		{
			m_X = 0;
			m_Y = 0;
		}

		/// <summary>
		/// XY initializer
		/// </summary>
		/// <param name="x"> x coordinate </param>
		/// <param name="y"> y coordinate</param>
		public NanoXY(double x, double y)
		{
			m_X = x;
			m_Y = y;
		}

		/// <summary>
		/// Copy constructor
		/// </summary>
		/// <param name="xy">NanoXY, XY coordinate</param>
		public NanoXY(NanoXY xy)
		{
			m_X = xy.m_X;
			m_Y = xy.m_Y;
		}

		#endregion Programmer Defined Members

		#region ICloneable Members

		public object Clone()
		{
			return new NanoXY(this);
		}

		#endregion ICloneable Members

		#region Accessors
		public double X
		{
			get
			{
				return m_X;
			}
			set
			{
				m_X = value;
			}
		}

		public double Y
		{
			get
			{
				return m_Y;
			}
			set
			{
				m_Y = value;
			}
		}

		public void Add(NanoXY coord)
		{
			m_X += coord.X;
			m_Y += coord.Y;
		}

		/// <summary>
		/// A zero divisor gives infinity or NaN rather than throwing.
		/// </summary>
		public void Divide(double divisor)
		{
			m_X /= divisor;
			m_Y /= divisor;
		}

		public void Subtract(NanoXY coord)
		{
			m_X -= coord.X;
			m_Y -= coord.Y;
		}

		/// <summary>
		/// Copy values from another coordinate
		/// </summary>
		/// <param name="coord"></param>
		/// <returns></returns>
		public NanoXY Copy(NanoXY coord)
		{
			m_X = coord.X;
			m_Y = coord.Y;
			// Returns this so calls can be chained.
			return this;
		}
		#endregion Accessors
	}

	/// <summary>
	/// Coordinate class, used for sorting 
	/// </summary>
	public class NanoCoordinate : NanoXY, ICloneable
	{
		#region Programmer Defined Members

		protected double m_Z;

		/// <summary>
		/// XYZ initializer
		/// </summary>
		public NanoCoordinate()
		{
			m_X = 0;
			m_Y = 0;
			m_Z = 0;
		}

		/// <summary>
		/// XYZ initializer
		/// </summary>
		/// <param name="x"> x coordinate </param>
		/// <param name="y"> y coordinate</param>
		/// <param name="z"> z coordinate</param>
		public NanoCoordinate(double x, double y, double z)
		{
			m_X = x;
			m_Y = y;
			m_Z = z;
		}

		/// <summary>
		/// Z starts at zero since the source has none.
		/// </summary>
		public NanoCoordinate(NanoXY xy)
		{
			m_X = xy.X;
			m_Y = xy.Y;
			m_Z = 0;
		}

		/// <summary>
		/// Copy constructor
		/// </summary>
		/// <param name="info">NanoCoordinate, XYZ coordinate</param>
		public NanoCoordinate(NanoCoordinate info)
		{
			m_X = info.m_X;
			m_Y = info.m_Y;
			m_Z = info.m_Z;
		}

		#endregion Programmer Defined Members

		#region ICloneable Members

		/// <summary>
		/// This hides the base method rather than overriding it. ICloneable is redeclared so it
		/// maps here, but a call through a NanoXY reference returns a NanoXY without Z.
		/// </summary>
		public new object Clone()
		{
			return new NanoCoordinate(this);
		}

		#endregion ICloneable Members

		#region Accessors

		public double Z
		{
			get
			{
				return m_Z;
			}
			set
			{
				m_Z = value;
			}
		}

		public void Add(NanoCoordinate coord)
		{
			m_X += coord.X;
			m_Y += coord.Y;
			m_Z += coord.Z;
		}

		/// <summary>
		/// This also hides the base method, so a call through a NanoXY reference leaves Z
		/// undivided. A zero divisor gives infinity or NaN rather than throwing.
		/// </summary>
		public new void Divide(double divisor)
		{
			m_X /= divisor;
			m_Y /= divisor;
			m_Z /= divisor;
		}

		public void Subtract(NanoCoordinate coord)
		{
			m_X -= coord.X;
			m_Y -= coord.Y;
			m_Z -= coord.Z;
		}

		/// <summary>
		/// The sum is built on a copy of A, so neither argument is changed.
		/// </summary>
		public static NanoCoordinate Add(NanoCoordinate A, NanoCoordinate B)
		{
			NanoCoordinate sum = new NanoCoordinate(A);
			sum.Add(B);
			return sum;
		}

		public static NanoCoordinate Subtract(NanoCoordinate A, NanoCoordinate B)
		{
			NanoCoordinate sum = new NanoCoordinate(A);
			sum.Subtract(B);
			return sum;
		}

		/// <summary>
		/// Copy values from another coordinate
		/// </summary>
		/// <param name="coord"></param>
		/// <returns></returns>
		public NanoCoordinate Copy(NanoCoordinate coord)
		{
			m_X = coord.X;
			m_Y = coord.Y;
			m_Z = coord.Z;
			return this;
		}
		#endregion Accessors

		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}

			NanoCoordinate p = obj as NanoCoordinate;
			if ((object)p == null)
			{
				return false;
			}

			// Only X and Y are compared, so two coordinates that differ only in Z are equal.
			return (m_X == p.m_X) && (m_Y == p.m_Y);
		}

		public bool Equals(NanoCoordinate p)
		{
			if ((object)p == null)
			{
				return false;
			}

			return (m_X == p.m_X) && (m_Y == p.m_Y);
		}

		public override int GetHashCode()
		{
			// Each component is truncated before the XOR, so equal X and Y always give equal
			// hashes; for example (2.7, 3.1) hashes as 2 ^ 3 = 1.
			return (int)m_X ^ (int)m_Y;
		}
	}
}
