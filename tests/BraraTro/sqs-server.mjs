// Test helper, not product code: runs fauxqs (an npm package: a small SQS-compatible server, standing in for
// Amazon SQS, which can't be had here) on 127.0.0.1 only, for QueueCommunicatorTests.
// Usage: node sqs-server.mjs <folder of the installed fauxqs package> <port>
import net from "node:net";
import path from "node:path";
import { pathToFileURL } from "node:url";

// fauxqs listens on every interface; keep it on loopback.
const listen = net.Server.prototype.listen;
net.Server.prototype.listen = function (options, ...rest) {
  if (options && typeof options === "object") {
    options = { ...options, host: "127.0.0.1" };
  }
  return listen.call(this, options, ...rest);
};

const { startFauxqs } = await import(pathToFileURL(path.join(process.argv[2], "dist", "app.js")).href);
await startFauxqs({ port: Number(process.argv[3]), logger: false });
console.log(`SQS-compatible server on http://127.0.0.1:${process.argv[3]}`);
