/*
 * Lists the graph data series, numbered explicitly from 1 to 39, with Unknown left at 0. Each
 * Description holds the JSON property name of its series. GraphPointArrayConverter matches those
 * same names with its own switch instead of reading these attributes, so the two lists must be
 * kept in step. The numbers are explicit, so reordering the members does not change their values.
 */
using System.ComponentModel;

namespace HiveServer.Client.Enums
{
	public enum GraphAttribute
	{
		/// <summary>
		/// Implicitly 0, which is also default(GraphAttribute). The converter never puts it into
		/// parsed data.
		/// </summary>
		Unknown,
		[Description("vbatIn")]
		VoltageBatteryIn		= 1,
		[Description("vbatOut")]
		VoltageBatteryOut		= 2,
		[Description("vbatEnv")]
		VoltageBatteryEnv		= 3,
		[Description("vbatGw")]
		VoltageBatteryGw		= 4,
		[Description("tempIn")]
		TemperatureIn			= 5,
		[Description("tempOut")]
		TemperatureOut			= 6,
		[Description("tempC")]
		TemperatureCounter		= 7,
		[Description("tempEnv")]
		TemperatureEnvironment	= 8,
		[Description("inTotal")]
		CountInTotal			= 9,
		[Description("outTotal")]
		CountOutTotal			= 10,
		/// <summary>
		/// CountsInAll, CountsOutAll and FFT hold int arrays in parsed points. Every other series
		/// holds a float.
		/// </summary>
		[Description("inCounts")]
		CountsInAll				= 11,
		[Description("outCounts")]
		CountsOutAll			= 12,
		[Description("humidityIn")]
		HumidityIn				= 13,
		[Description("humidityOut")]
		HumidityOut				= 14,
		[Description("humidityC")]
		HumidityCounter			= 15,
		[Description("humidityEnv")]
		HumidityEnvironment		= 16,
		[Description("weight")]
		Weight					= 17,
		[Description("pressure")]
		Pressure				= 18,
		[Description("pressureC")]
		PressureCounter			= 19,
		[Description("pressureGw")]
		PressureGateway			= 20,
		[Description("pressureEnv")]
		PressureEnvironment		= 21,
		[Description("frequency")]
		Frequency				= 22,
		[Description("amplitude")]
		Amplitude				= 23,
		[Description("rssiIn")]
		RssiIn					= 24,
		[Description("rssiOut")]
		RssiOut					= 25,
		[Description("rssiGw")]
		RssiGw					= 26,
		[Description("rssiEnv")]
		RssiEnv					= 27,
		[Description("co2")]
		CO2						= 28,
		[Description("tvoc")]
		Tvoc					= 29,
		[Description("ccs811i")]
		CCS811I					= 30,
		[Description("ccs811v")]
		CCS811V					= 31,
		[Description("magX")]
		MagX					= 32,
		[Description("magY")]
		MagY					= 33,
		[Description("magZ")]
		MagZ					= 34,
		[Description("accX")]
		AccX					= 35,
		[Description("accY")]
		AccY					= 36,
		[Description("accZ")]
		AccZ					= 37,
		[Description("fft")]
		FFT						= 38,
		[Description("fftPeak")]
		FFTPeak					= 39
	}
}
