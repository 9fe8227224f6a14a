using System.Diagnostics;
using TalvilioComm;
using TalvilioDBase;

namespace Tests
{
	/// <summary>
	/// Starts a socat pty pair under /tmp and the device stand-in (InstrumentSim, unit 1, QPM1's
	/// model code 2087) on one end; the tests talk to the other end through ComCheck.
	/// </summary>
	public class CommSim : IDisposable
	{
		public readonly string Dir = Directory.CreateTempSubdirectory("comm").FullName;
		readonly Process socat, sim;

		public CommSim()
		{
			socat = Process.Start("socat", $"pty,raw,echo=0,link={Dir}/a pty,raw,echo=0,link={Dir}/b");
			// socat creates the links on its own schedule, so the loop polls up to 50 times, 100
			// ms apart (about five seconds), until both links exist.
			for (int i = 0; i < 50 && !(File.Exists($"{Dir}/a") && File.Exists($"{Dir}/b")); i++)
			{
				Thread.Sleep(100);
			}
			sim = Process.Start(new ProcessStartInfo("dotnet", $"{AppContext.BaseDirectory}InstrumentSim.dll {Dir}/b 2087") { RedirectStandardOutput = true });
			sim.StandardOutput.ReadLine();
		}

		public void Dispose()
		{
			// Both processes are stopped and waited for before the temp directory holding the pty
			// links is removed.
			sim.Kill();
			socat.Kill();
			sim.WaitForExit();
			socat.WaitForExit();
			Directory.Delete(Dir, true);
		}
	}

	public class CommTests : IClassFixture<CommSim>
	{
		readonly CommSim sim;

		public CommTests(CommSim sim)
		{
			this.sim = sim;
		}

		// Built as DeviceManagerService.InitComm builds it for QPM1, on the stand-in's port.
		ComCheck Make(string protocol = "Modbus RTU", int prs = 2087)
		{
			var qpm1 = new QPM1.Programs();
			var c = new ComCheck(17, prs);
			c.CommonInfos = qpm1.GetItemCommonInfos();
			c.SifCommonInfos = qpm1.GetSifItemCommonInfos();
			c.BlockRWItems = qpm1.GetRWItems();
			c.UpdateComSet(qpm1.GetComSet());
			// Built from the two lists loaded just above.
			c.AllCommon = c.CommonInfos.Concat(c.SifCommonInfos).ToList();
			c.ComSet.Port = sim.Dir + "/a";
			c.ComSet.Protocol = protocol;
			// A pty refuses even parity (QPM1's default); parity means nothing on it.
			c.ComSet.Parity = "None";
			c.ComSet.TimeOut = 1000;
			// Applies the edited ComSet. FrameRulesCrcLrcAndSum calls it again after each protocol
			// change.
			c.LoadComSet();
			return c;
		}

		/// <summary>
		/// Clears ComPortOpen as well as closing the port, since a successful ConnectChk sets the
		/// flag true.
		/// </summary>
		static void Close(ComCheck c)
		{
			c.SKCom.PortClose();
			c.ComPortOpen = false;
		}

		[Fact]
		public void ConnectChkTellsThisModelAnotherModelAndNoAnswer()
		{
			var c = Make();
			Assert.Equal((short)ComCheck.ResultCode.RESULT_CODE_NORMAL, c.ConnectChk(1));
			Assert.True(c.ComPortOpen);
			Assert.Equal((short)ComCheck.ResultCode.RESULT_CODE_ERROR_RECIVE, c.ConnectChk(5));
			Close(c);
			var other = Make("Modbus RTU", 2030);
			// Register 0000 still holds 2087, which differs from the expected 2030. ConnectChk
			// reports that mismatch as RESULT_CODE_ERROR_SEND.
			Assert.Equal((short)ComCheck.ResultCode.RESULT_CODE_ERROR_SEND, other.ConnectChk(1));
			Close(other);
		}

		[Fact]
		public void OneItemWriteThenReadBack()
		{
			var c = Make();
			var item = c.CommonInfos.Single(x => x.Instrument == 1 && x.Address == "01F4H");
			// FF38 is -200 as a signed 16-bit word (65336 - 65536). Value is then zeroed so that
			// only the read can put -200 back.
			Assert.Equal(Ecst.OK, c.OneItemWrite(item, 1, "FF38", false, 1000));
			item.Value = 0;
			Assert.Equal(Ecst.OK, c.OneItemRead(1, "01F4H", 1, 1000));
			Assert.Equal(-200, item.Value);
			Close(c);
		}

		[Fact]
		public void BlockReadFillsATwoWordValue()
		{
			var c = Make("Modbus ASCII");
			var block = c.BlockRWItems.Single(x => x.Item1 == "0190H");
			// Writes the two words 0001 and 86A0 at 0190, which is 0x186A0 = 100000. The block
			// read must then join them high word first into one value.
			Assert.Equal(Ecst.ComNoError, c.ComErrMk(1, c.WriteDT(c.GetEqAddr(1), "0190", "000186A0", "0002", "02", 1, 1000)));
			Assert.Equal(Ecst.Normal, c.OneItemRead(1, block.Item1, block.Item2, 1000));
			Assert.Equal(100000, c.CommonInfos.Single(x => x.Instrument == 1 && x.Address == "0190H").Value);
			Close(c);
		}

		[Fact]
		public void TalvilioWriteAndRead()
		{
			var c = Make("Talvilio");
			string eq = c.GetEqAddr(1);
			Assert.Equal(Ecst.ComNoError, c.ComErrMk(1, c.WriteDT(eq, "0010", "4510", "0001", "02", 1, 1000)));
			Assert.Equal(Ecst.ComNoError, c.ComErrMk(1, c.ReadDT(eq, "0010", "0001", 1, 1000)));
			// GetNData gives the data field of the last answer, the word just written.
			Assert.Equal("4510", c.SKCom.GetNData());
			Assert.Equal((short)ComCheck.ResultCode.RESULT_CODE_NORMAL, c.ConnectChk(1));
			Close(c);
		}

		[Fact]
		public void FrameRulesCrcLrcAndSum()
		{
			var c = Make();
			// Modbus RTU: the CRC of 01 03 00 00 00 01 is 84 0A (low byte first).
			Assert.Equal(Ecst.ComNoError, c.ComErrMk(1, "010300000001840A"));
			Assert.Equal(Ecst.CheckSumError, c.ComErrMk(1, "010300000001840B"));
			// The same good frame fails as a frame error when unit 2 is expected, because its
			// first byte is unit 01.
			Assert.Equal(Ecst.FrameError, c.ComErrMk(2, "010300000001840A"));
			c.ComSet.Protocol = "Modbus ASCII";
			c.LoadComSet();
			// Modbus ASCII: the LRC is minus the byte sum, 01+03+01 = 05 gives FB.
			Assert.Equal(Ecst.ComNoError, c.ComErrMk(1, ":010300000001FB\r\n"));
			Assert.Equal(Ecst.CheckSumError, c.ComErrMk(1, ":010300000001FC\r\n"));
			c.ComSet.Protocol = "Talvilio";
			c.LoadComSet();
			// Talvilio: "0100RD" sums to 0x157, sent as 57.
			Assert.Equal(Ecst.ComNoError, c.ComErrMk(1, "\x02" + "0100RD57\x03"));
			// A wrong Talvilio sum only has to give some error code above ComNoError.
			Assert.True(c.ComErrMk(1, "\x02" + "0100RD58\x03") > Ecst.ComNoError);
			Assert.Equal(Ecst.NoResponse, c.ComErrMk(1, null));
		}
	}
}
