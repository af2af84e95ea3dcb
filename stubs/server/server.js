// Stand-in for the game's room server: a plain socket.io relay between the game (a room's host)
// and the phones of its room. Port from PORT (default 3000), bound to 127.0.0.1.
const { createServer } = require('http');
const { Server } = require('socket.io');

const port = Number(process.env.PORT || 3000);
const httpServer = createServer();
const io = new Server(httpServer);
const rooms = new Map(); // code -> { host: socket id, phones: Set of socket ids }

function newCode() {
  let code;
  do {
    code = '';
    for (let i = 0; i < 4; i++) code += String.fromCharCode(65 + Math.floor(Math.random() * 26));
  } while (rooms.has(code));
  return code;
}

function leave(socket) {
  const room = rooms.get(socket.data.room);
  socket.data.room = null;
  if (room && room.phones.delete(socket.id)) io.to(room.host).emit('user.leaveRoom', { socket: socket.id });
}

io.on('connection', (socket) => {
  socket.onAny((event, data) => {
    data = data || {};
    if (event === 'game.requestRoom') {
      const code = newCode();
      rooms.set(code, { host: socket.id, phones: new Set() });
      socket.emit('server.requestedRoom', { id: code });
    } else if (event === 'game.rejoinRoom') {
      const room = rooms.get(data.roomCode);
      if (room) {
        room.host = socket.id;
        socket.emit('server.rejoinedRoom', {});
      }
    } else if (event === 'game.destroyRoom') {
      rooms.delete(data.room);
    } else if (event === 'game.findConnections') {
      const room = rooms.get(data.room);
      socket.emit('server.foundConnections', { connections: room ? [...room.phones] : [] });
    } else if (event.startsWith('game.')) {
      const room = rooms.get(data.room);
      if (data.id) io.to(data.id).emit(event, data);
      else if (room) for (const id of room.phones) io.to(id).emit(event, data);
    } else if (event === 'user.leaveRoom') {
      leave(socket);
    } else if (event.startsWith('user.')) {
      const room = rooms.get(data.room);
      if (!room) return;
      if (socket.data.room !== data.room) {
        leave(socket);
        socket.data.room = data.room;
        room.phones.add(socket.id);
      }
      io.to(room.host).emit(event, { ...data, id: socket.id });
    }
  });
  socket.on('disconnect', () => leave(socket));
});

httpServer.listen(port, '127.0.0.1', () => console.log(`room server listening on http://127.0.0.1:${port}`));
