#!/usr/bin/python3
"""Stands in for the Modbus RTU device that ControlModbus drives; it is no part of the library.

Usage: /usr/bin/python3 stubs/modbus_device.py PORT [VALUE ...]

Starts socat with a raw pseudo-terminal pair, one end linked at the path PORT (the port name to
give ControlModbus), and serves slave address 1 on the other end with pymodbus: 100 holding
registers, all 0 at start, and 100 input registers holding the VALUEs (decimal or 0x...) from
address 0 on, the rest 0. Register address N is entry N of each table. Runs until it is stopped,
then stops its socat.
"""
import os
import signal
import subprocess
import sys
import time

from pymodbus.datastore import ModbusSequentialDataBlock, ModbusServerContext, ModbusSlaveContext
from pymodbus.server import StartSerialServer
from pymodbus.transaction import ModbusRtuFramer

port = sys.argv[1]
device_end = port + ".device"
values = [int(value, 0) for value in sys.argv[2:]]
socat = subprocess.Popen(["socat", "pty,raw,echo=0,link=" + port, "pty,raw,echo=0,link=" + device_end])
signal.signal(signal.SIGTERM, lambda *args: sys.exit(0))
try:
    while not (os.path.exists(port) and os.path.exists(device_end)):
        if socat.poll() is not None:
            sys.exit("socat stopped")
        time.sleep(0.05)
    slave = ModbusSlaveContext(hr=ModbusSequentialDataBlock(0, [0] * 100),
                               ir=ModbusSequentialDataBlock(0, (values + [0] * 100)[:100]), zero_mode=True)
    StartSerialServer(context=ModbusServerContext(slaves={1: slave}, single=False),
                      framer=ModbusRtuFramer, port=device_end, baudrate=9600)
finally:
    socat.terminate()
    socat.wait()
